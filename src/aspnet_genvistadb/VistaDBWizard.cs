/*
 * Turns an XML dataset schema into VistaDB tables, either creating a new database file or
 * upgrading an existing one. The schema's tables, columns, indexes and foreign keys are first read
 * into nested Schema* objects. The tables are then split into those to create and existing ones
 * flagged for conversion. Flagged tables lose their foreign keys and plain indexes, get their
 * columns altered, have their data converted and regain their constraints. New tables are created
 * next, and foreign keys are added last, all in one transaction. Progress goes out through a
 * delegate as event-args objects that each know how to update a grouped ListView.
 */
using System;
using System.Collections.Generic;
using VistaDB;
using VistaDB.DDA;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace aspnet_genvistadb
{
	static class VistaDBWizard
	{
		#region Helper methods

		/// <summary>
		/// The prefixes come only from xmlns: attributes on the root element's first child, not
		/// from the root itself, so that child must declare xs, msdata, msprop and mstns. If it has
		/// none, the manager is returned without these prefixes.
		/// </summary>
		static XmlNamespaceManager CreateNSMgr(XmlDocument dom, params string[] namespacePrefixes)
		{
			XmlNamespaceManager MyManager = new XmlNamespaceManager(dom.NameTable);
			XmlNode node = dom.DocumentElement.FirstChild;

			if (node != null)
			{
				foreach (XmlAttribute att in node.Attributes)
				{
					if (att.Name.StartsWith("xmlns:"))
					{
						// "xmlns:" is six characters, so xmlns:msdata yields the prefix "msdata".
						string prefix = att.Name.Substring(6);
						MyManager.AddNamespace(prefix, att.Value);
					}
				}
			}
			return MyManager;
		}

		#endregion

		#region Scheme XML structure processing

		/// <summary>
		/// Each xs:element in the table's sequence becomes one column, and identityDom is passed on
		/// so each column can look up its own seed and step.
		/// </summary>
		static List<ISchemaColumn> GetColumnsFromXML(XmlNode parentNode, XmlDocument identityDom, XmlNamespaceManager namespaces)
		{
			List<ISchemaColumn> cols = new List<ISchemaColumn>();
			foreach (XmlNode node in parentNode.SelectNodes("xs:complexType/xs:sequence/xs:element", namespaces))
			{
				cols.Add(new SchemaColumn(node, identityDom, namespaces));
			}
			return cols;
		}
		/// <summary>
		/// Indexes come from the separate document parsed out of the table's msprop:indexes
		/// attribute. A null indexDom yields an empty list.
		/// </summary>
		static List<ISchemaIndex> GetIndexesFromXml(XmlNode parentNode, XmlDocument indexDom, XmlNamespaceManager namespaces)
		{
			List<ISchemaIndex> indexes = new List<ISchemaIndex>();
			XmlNodeList nodes = null;
			if (indexDom != null)
				nodes = indexDom.DocumentElement.SelectNodes("xs:element[@name='indexes' and @msdata:IsDataSet='true']/xs:complexType/xs:choice/xs:element/xs:complexType/xs:sequence/xs:element", namespaces);
			if (nodes != null)
			{
				foreach (XmlNode node in nodes)
				{
					indexes.Add(new SchemaIndex(node, namespaces));
				}
			}
			return indexes;
		}
		/// <summary>
		/// Reads each xs:unique constraint under the dataset element and attaches it to the table
		/// named by its selector. Constraints whose table is not found are dropped without notice.
		/// This must run before GetRelationshipsFromXml, because relationships find their primary
		/// table by these index names.
		/// </summary>
		static void GetUniqueIndexesFromXml(XmlNode parentNode, List<ISchemaTable> tables, XmlNamespaceManager namespaces)
		{
			foreach (XmlNode node in parentNode.SelectNodes("xs:schema/xs:element[@msdata:IsDataSet='true']/xs:unique", namespaces))
			{
				bool isPrimary = false;
				if (node.Attributes["msdata:PrimaryKey"] != null)
				{
					// Equals is case-sensitive, so only the exact value "true" makes a primary
					// index; any other value gives a unique index.
					isPrimary = node.Attributes["msdata:PrimaryKey"].Value.Equals("true");
				}
				XmlNode select;
				if ((select = node.SelectSingleNode("xs:selector", namespaces)) != null)
				{
					string tableName = select.Attributes["xpath"].Value;
					if (tableName.StartsWith(".//mstns:"))
					{
						// ".//mstns:" is nine characters, so ".//mstns:Users" becomes "Users".
						tableName = tableName.Substring(9);
					}
					// Table names are matched case-sensitively, and the first match wins.
					var table = tables.Find(delegate(ISchemaTable match) { return match.Name.Equals(tableName); });
					if (table != null)
					{
						if (isPrimary)
						{
							table.Indexes.Add(new SchemaPrimaryIndex(node, namespaces));
						}
						else
						{
							table.Indexes.Add(new SchemaUniqueIndex(node, namespaces));
						}
					}
				}
			}
		}
		/// <summary>
		/// Each xs:field becomes one column name, with a leading "mstns:" (six characters) removed,
		/// so "mstns:UserId" gives "UserId". Values without the prefix are kept as they are.
		/// </summary>
		static List<string> GetRelationColumnsFromXml(XmlNode relNode, XmlNamespaceManager namespaces)
		{
			List<string> cols = new List<string>();
			foreach (XmlNode fieldNode in relNode.SelectNodes("xs:field", namespaces))
			{
				var colStr = fieldNode.Attributes["xpath"].Value;
				if (colStr.StartsWith("mstns:"))
				{
					cols.Add(colStr.Substring(6));
				}
				else
				{
					cols.Add(colStr);
				}
			}
			return cols;
		}
		/// <summary>
		/// Each keyref is attached to the table named by its selector, which is the referencing
		/// table, not the referenced one. A keyref without a selector is still constructed but is
		/// then discarded.
		/// </summary>
		static void GetRelationshipsFromXml(XmlNode parentNode, List<ISchemaTable> tables, XmlNamespaceManager namespaces)
		{
			foreach (XmlNode node in parentNode.SelectNodes("xs:schema/xs:element[@msdata:IsDataSet='true']/xs:keyref", namespaces))
			{
				SchemaRelationship rel = new SchemaRelationship(node, tables, namespaces);
				XmlNode select;
				if ((select = node.SelectSingleNode("xs:selector", namespaces)) != null)
				{
					string tableName = select.Attributes["xpath"].Value;
					if (tableName.StartsWith(".//mstns:"))
					{
						tableName = tableName.Substring(9);
					}
					var table = tables.Find(delegate(ISchemaTable match) { return match.Name.Equals(tableName); });
					if (table != null)
					{
						table.Relationships.Add(rel);
					}
				}
			}
		}
		/// <summary>
		/// Each element in the dataset's xs:choice becomes a table. The table's relationships list
		/// starts empty and is filled later by GetRelationshipsFromXml.
		/// </summary>
		static List<ISchemaTable> GetTablesFromXml(XmlNode parentNode, XmlNamespaceManager namespaces)
		{
			List<ISchemaTable> tables = new List<ISchemaTable>();
			foreach (XmlNode node in parentNode.SelectNodes("xs:schema/xs:element[@msdata:IsDataSet='true']/xs:complexType/xs:choice/xs:element", namespaces))
			{
				tables.Add(new SchemaTable(node, namespaces));
			}
			return tables;
		}

		#endregion

		#region Wizard class

		/// <summary>
		/// Every call in this file passes 0 as the percentage. The real progress travels inside
		/// userState, which is always one of the StepChangedEventArgs types below.
		/// </summary>
		public delegate void ProgressReporter(int progressPercentage, object userState);
		public static void DoWizard(string destinationFileName, XmlDocument schemaDom, ProgressReporter reportProgress)
		{
			// All four Init sub-steps are announced before any work, so the UI shows them as
			// pending. Each is completed only after its phase finishes.
			reportProgress(0, new NewStepEventArgs("Init", "Prepearing schema"));
			reportProgress(0, new NewSubStepEventArgs("Init", "Load", "Loading data"));
			reportProgress(0, new NewSubStepEventArgs("Init", "Table", "Loading tables"));
			reportProgress(0, new NewSubStepEventArgs("Init", "Unique", "Loading constraints"));
			reportProgress(0, new NewSubStepEventArgs("Init", "Rel", "Loading relationships"));

			// Each Init sub-step is marked complete right after its phase, and the Init row itself
			// becomes checked once all four are complete.
			XmlNamespaceManager namespaces = CreateNSMgr(schemaDom, "xs", "msdata", "msprop");
			reportProgress(0, new SubStepCompletedEventArgs("Init", "Load"));

			// look for tables
			List<ISchemaTable> tables = GetTablesFromXml(schemaDom.DocumentElement, namespaces);
			reportProgress(0, new SubStepCompletedEventArgs("Init", "Table"));

			// look for unique indexes
			GetUniqueIndexesFromXml(schemaDom.DocumentElement, tables, namespaces);
			reportProgress(0, new SubStepCompletedEventArgs("Init", "Unique"));

			// look for relations
			GetRelationshipsFromXml(schemaDom.DocumentElement, tables, namespaces);

			// sort tables based on relationships
			SortTablesByRelationships(tables);
			reportProgress(0, new SubStepCompletedEventArgs("Init", "Rel"));

			// PackDatabase runs on the file name after the inner using block has disposed the
			// database, but while the DDA object is still open.
			using (var dda = VistaDBEngine.Connections.OpenDDA())
			{
				reportProgress(0, new NewStepEventArgs("DBInit", "Prepearing database"));
				IVistaDBDatabase database;
				// An existing file is opened in exclusive read-write mode, and a missing one is
				// created.
				if (File.Exists(destinationFileName))
				{
					database = dda.OpenDatabase(destinationFileName, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null);
				}
				else
				{
					database = dda.CreateDatabase(destinationFileName, true, null, 4, 0, false);
				}

				bool pack = false;
				using (database)
				{
					// Everything from here to CommitTransaction runs in one transaction. An
					// exception anywhere in these steps means CommitTransaction is never reached.
					database.BeginTransaction();

					// check for tables existing, and output to 2 lists
					List<ISchemaTable> createTables, alterTables;
					SeparateTablesIntoToCreateAndToAlter(tables, database, reportProgress, out createTables, out alterTables);

					// The order matters. Foreign keys and plain indexes are dropped first, then
					// columns are altered without constraints, data is converted, and constraints
					// and indexes are re-added. New tables are created after that, and foreign
					// keys come last, once every table exists.
					AlterTableStructuresPreMigrate(alterTables, database);

					// ConvertTables
					MigrateTableData(alterTables, database);

					// update existing tables to include constraints added in newer version
					AlterTableStructuresPostMigrate(alterTables, database);

					// create tables
					CreateNewTables(createTables, database, reportProgress);

					// Existing tables that need no conversion are in neither list. So when every
					// table already exists and none is flagged, relationships are not recreated,
					// and DBInit is completed directly.
					if (alterTables.Count == 0 && createTables.Count == 0)
					{
						// Every table exists in existing database, skip relationship required that existing database has expected relationships
						reportProgress(0, new StepCompletedEventArgs("DBInit"));
					}
					else
					{
						// Create Relationships
						CreateRelationships(tables, database, reportProgress);

						// Only existing tables that were altered trigger a pack; a database
						// holding only newly created tables is not packed.
						if (alterTables.Count > 0)
						{
							// Queue pack since not all tables were new.
							pack = true;
						}
					}

					// finilize and commit changes
					database.CommitTransaction();
				}

				if (pack)
				{
					reportProgress(0, new NewStepEventArgs("Pack", "Finalizing database."));
					// Each callback is forwarded as a StepChangedEventArgs for the "Pack" row,
					// which sets that row's P tag to progress.Progress.
					dda.PackDatabase(destinationFileName, null, true, delegate(IVistaDBOperationCallbackStatus progress) 
						{
							reportProgress(0, new StepChangedEventArgs("Pack", progress.Progress));
						}
					);
					reportProgress(0, new StepCompletedEventArgs("Pack"));
				}
			}
		}
		/// <summary>
		/// Builds a map from each referenced table to the tables whose relationships point at it.
		/// The comparer then puts referenced tables before tables nobody references. Between two
		/// referenced tables, the one whose dependents include the other comes first. For example,
		/// if Orders has a key to Users, the map is Users -&gt; [Orders], and compare(Users,
		/// Orders) returns -1, so Users sorts first.
		/// </summary>
		static void SortTablesByRelationships(List<ISchemaTable> tables)
		{
			Dictionary<ISchemaTable, List<ISchemaTable>> tableDeps = new Dictionary<ISchemaTable, List<ISchemaTable>>();
			foreach (var table in tables)
			{
				foreach (var rel in table.Relationships)
				{
					List<ISchemaTable> deps;
					if (tableDeps.ContainsKey(rel.PrimaryTable))
					{
						deps = tableDeps[rel.PrimaryTable];
					}
					else
					{
						deps = new List<ISchemaTable>();
						tableDeps.Add(rel.PrimaryTable, deps);
					}
					deps.Add(table);
				}
			}

			tables.Sort(delegate(ISchemaTable a, ISchemaTable b)
				{
					// When neither table is referenced, they compare as equal and their relative
					// order is left to List.Sort.
					if (tableDeps.ContainsKey(a) || tableDeps.ContainsKey(b))
					{
						if (tableDeps.ContainsKey(a) && tableDeps.ContainsKey(b))
						{
							if (tableDeps[a].Contains(b))
								return -1;
							if (tableDeps[b].Contains(a))
								return 1;
							return 0;
						}

						if (tableDeps.ContainsKey(a))
						{
							return -1;
						}
						return 1;
					}
					return 0;
				}
			);
		}
		/// <summary>
		/// Tables missing from the database go to createTables. An existing table goes to
		/// alterTables only when a conversion test is registered under its lowercase name and
		/// returns true; otherwise it is only reported as "Scanning" and left as it is. Every table
		/// gets a DBInit sub-step keyed by its name.
		/// </summary>
		static void SeparateTablesIntoToCreateAndToAlter(List<ISchemaTable> schemaTables, IVistaDBDatabase database, ProgressReporter reportProgress, out List<ISchemaTable> createTables, out List<ISchemaTable> alterTables)
		{
			createTables = new List<ISchemaTable>();
			alterTables = new List<ISchemaTable>();
			var databaseTables = database.GetTableNames();
			foreach (var table in schemaTables)
			{
				if (databaseTables.Contains(table.Name))
				{
					// Conversion entries are looked up by the lowercased table name, so their keys
					// must be lowercase.
					string lookup = table.Name.ToLowerInvariant();
					if (ConvertTableWizards.ConversionTest.ContainsKey(lookup) && ConvertTableWizards.ConversionTest[lookup](table, database))
					{
						reportProgress(0, new NewSubStepEventArgs("DBInit", table.Name, "Converting " + table.Name));
						alterTables.Add(table);
					}
					// This is true exactly when the conversion test above did not add the table.
					if (!alterTables.Contains(table))
					{
						reportProgress(0, new NewSubStepEventArgs("DBInit", table.Name, "Scanning " + table.Name));
					}
				}
				else
				{
					reportProgress(0, new NewSubStepEventArgs("DBInit", table.Name, "Creating " + table.Name));
					createTables.Add(table);
				}
			}
		}
		/// <summary>
		/// Scans every table in the database and maps each referenced table name to the referencing
		/// table names and their foreign-key names. It then drops each foreign key that points at a
		/// table being altered, even when the referencing table is not itself being altered.
		/// Finally it drops every non-foreign-key regular index on the tables being altered.
		/// </summary>
		static void AlterTableStructuresPreMigrate(List<ISchemaTable> tables, IVistaDBDatabase database)
		{
			// check for foreign keys that needs dropping, so the schemes can get updated
			Dictionary<string, Dictionary<string, List<string>>> FKsToDrop = new Dictionary<string, Dictionary<string, List<string>>>();
			// With nothing to alter, the scan is skipped and the loops below do nothing.
			if (tables.Count > 0)
			{
				foreach (string tableName in database.GetTableNames())
				{
					using (IVistaDBTableSchema schema = database.TableSchema(tableName))
					{
						foreach (var rel in schema.ForeignKeys.Values)
						{
							Dictionary<string, List<string>> tableFKs;

							if (!FKsToDrop.ContainsKey(rel.PrimaryTable))
							{
								tableFKs = new Dictionary<string, List<string>>();
								FKsToDrop.Add(rel.PrimaryTable, tableFKs);
							}
							else
							{
								tableFKs = FKsToDrop[rel.PrimaryTable];
							}



							List<string> tableFKsList;
							if (!tableFKs.ContainsKey(tableName))
							{
								tableFKsList = new List<string>();
								tableFKs.Add(tableName, tableFKsList);
							}
							else
							{
								tableFKsList = tableFKs[tableName];
							}

							tableFKsList.Add(rel.Name);
						}
					}
				}
			}
			foreach (var schemaTable in tables)
			{
				if (FKsToDrop.ContainsKey(schemaTable.Name))
				{
					foreach (string tableName in FKsToDrop[schemaTable.Name].Keys)
					{
						using (IVistaDBTable table = database.OpenTable(tableName, true, false))
						{
							foreach (string fkName in FKsToDrop[schemaTable.Name][tableName])
							{
								table.DropForeignKey(fkName);
							}
						}
					}
				}
			}

			// drop old version indexes (if such exists) so the upgrade conversion can add new indexes without naming conflicts
			foreach (var schemaTable in tables)
			{
				using (IVistaDBTable table = database.OpenTable(schemaTable.Name, true, false))
				{
					// Names are collected first and dropped afterwards, so RegularIndexes is not
					// changed while it is being enumerated.
					List<string> indexesToBeDropped = new List<string>();
					foreach (IVistaDBIndexInformation oldIndex in table.RegularIndexes)
					{
						if (!oldIndex.FKConstraint)
						{
							indexesToBeDropped.Add(oldIndex.Name);
						}
					}
					foreach (string dropName in indexesToBeDropped)
					{
						table.DropIndex(dropName);
					}
				}
			}
		}
		/// <summary>
		/// The first pass alters the columns of every flagged table without constraints. This means
		/// every added column exists before any conversion method runs. The second pass runs the
		/// conversion method registered under the table's lowercase name, if one exists.
		/// </summary>
		static void MigrateTableData(List<ISchemaTable> tables, IVistaDBDatabase database)
		{
			// Execute all table schema updates
			foreach (var table in tables)
			{
				table.AlterTable(database, false);
			}
			
			// Execute all table upgrade expressions that migrates that retains tables that were once supported but now has a new design.
			// these table has a more strict design, and old backup's will not fit into the new scheme
			foreach (var table in tables)
			{
				string lookup = table.Name.ToLowerInvariant();
				if (ConvertTableWizards.ConversionMethod.ContainsKey(lookup))
				{
					ConvertTableWizards.ConversionMethod[lookup](table, database);
				}
			}
		}
		/// <summary>
		/// Second pass, with constraints: it applies nullability and identities that were held back
		/// before, and redefines the indexes that were dropped in the pre-migrate step.
		/// </summary>
		static void AlterTableStructuresPostMigrate(List<ISchemaTable> tables, IVistaDBDatabase database)
		{
			foreach (var schemaTable in tables)
			{
				schemaTable.AlterTable(database, true);
			}
		}
		/// <summary>
		/// Each table is built from its columns and indexes, and the table returned by CreateTable
		/// is disposed at once. Foreign keys are added later in CreateRelationships.
		/// </summary>
		static void CreateNewTables(List<ISchemaTable> tables, IVistaDBDatabase database, ProgressReporter reportProgress)
		{
			foreach (var table in tables)
			{
				using (IVistaDBTableSchema schema = table.GenerateNewTable(database))
				{
					database.CreateTable(schema, true, false).Dispose();
				}
			}
		}
		/// <summary>
		/// Runs in sorted order. Every table gets its DBInit sub-step completed, whether it was
		/// created, converted or only scanned. Only tables with relationships are opened, and the
		/// opened table is disposed at once.
		/// </summary>
		static void CreateRelationships(List<ISchemaTable> tables, IVistaDBDatabase database, ProgressReporter reportProgress)
		{
			// create relationship, since all tables now exists
			foreach (var table in tables)
			{
				if (table.Relationships.Count > 0)
				{
					table.CreateRelationships(database).Dispose();
				}
				reportProgress(0, new SubStepCompletedEventArgs("DBInit", table.Name));
			}
		}

		#endregion

		#region Report progress arguments
		/// <summary>
		/// Base progress message. Key names a ListView row; Title and ProgressPercentage fill its
		/// sub-items. A row has sub-items T (title), P (percentage, held in Tag) and C (empty), and
		/// the row's own Tag holds a ProgressDisplayState.
		/// </summary>
		public class StepChangedEventArgs : ProgressChangedEventArgs
		{
			private string _key;
			private string _title;
			protected StepChangedEventArgs(string key, string title, int progressPercentage, object userState)
				: base(progressPercentage, userState)
			{
				_key = key;
				_title = title;
			}
			/// <summary>
			/// Carries only a new percentage for an existing row; the title is empty.
			/// </summary>
			public StepChangedEventArgs(string key, int progressPercentage)
				: this(key, string.Empty, progressPercentage, null)
			{
			}
			public string Key
			{
				get { return _key; }
			}
			public string Title
			{
				get { return _title; }
			}
			public virtual void UpdateListView(ListView list)
			{
				ListViewItem updateItem = list.Items[Key];
				UpdateItem(updateItem);
			}
			/// <summary>
			/// The P sub-item holds the percentage in Tag as a boxed int; the parent average below
			/// unboxes it with an int cast.
			/// </summary>
			protected virtual ListViewItem CreateItem()
			{
				ListViewItem item = new ListViewItem()
				{
					Name = this.Key,
					Tag = ProgressDisplayState.None,
					Checked = false
				};
				ListViewItem.ListViewSubItem sub = new ListViewItem.ListViewSubItem();
				sub.Name = "T";
				sub.Text = this.Title;
				item.SubItems.Add(sub);
				sub = new ListViewItem.ListViewSubItem();
				sub.Name = "P";
				sub.Tag = this.ProgressPercentage;
				item.SubItems.Add(sub);
				sub = new ListViewItem.ListViewSubItem();
				sub.Name = "C";
				item.SubItems.Add(sub);
				return item;
			}
			protected virtual void UpdateItem(ListViewItem item)
			{
				item.SubItems["P"].Tag = this.ProgressPercentage;
			}
		}
		/// <summary>
		/// Creates one ListViewGroup per step. The step's row is the group's first item and also
		/// the group's Tag. Sub-step averaging relies on the parent row being at index 0 of its
		/// group.
		/// </summary>
		public class NewStepEventArgs : StepChangedEventArgs
		{
			protected NewStepEventArgs(string key, string title, int progressPercentage, object userState)
				: base(key, title, progressPercentage, userState)
			{
			}
			public NewStepEventArgs(string key, string title)
				: this(key, title, 0, null)
			{
			}
			public override void UpdateListView(ListView list)
			{
				ListViewGroup group = new ListViewGroup();
				ListViewItem parent = CreateItem();
				group.Items.Add(parent);
				group.Tag = parent;
				list.Groups.Add(group);
				list.Items.Add(parent);
			}
		}
		/// <summary>
		/// Sets the row's percentage to 100 and checks it.
		/// </summary>
		class StepCompletedEventArgs : StepChangedEventArgs
		{
			protected StepCompletedEventArgs(string key, int progressPercentage, object userState)
				: base(key, string.Empty, progressPercentage, userState)
			{
			}
			public StepCompletedEventArgs(string key)
				: this(key, 100, null)
			{
			}
			protected override void UpdateItem(ListViewItem item)
			{
				base.UpdateItem(item);
				item.Checked = true;
			}
		}
		/// <summary>
		/// The row key becomes "parent.key", so "Init" and "Table" give "Init.Table". Sub-step keys
		/// therefore only need to be unique within their parent.
		/// </summary>
		public class SubStepChangedEventArgs : StepChangedEventArgs
		{
			string _parent;
			protected SubStepChangedEventArgs(string parentKey, string key, string title, int progressPercentage, object userState)
				: base(parentKey + "." + key, title, progressPercentage, userState)
			{
				this._parent = parentKey;
			}
			public SubStepChangedEventArgs(string parentKey, string key, int progressPercentage)
				: this(parentKey, key, string.Empty, progressPercentage, null)
			{
			}
			public string ParentKey
			{
				get { return this._parent; }
			}
			public override void UpdateListView(ListView list)
			{
				// A collapsed step keeps its sub-steps only in its group, so the sub-step is
				// looked up there rather than in the list's shown rows.
				ListViewItem parentItem = list.Items[ParentKey];
				UpdateItem(parentItem.Group.Items[Key]);
				long totalPercentage = 0;
				bool completed = true;
				// The loop starts at 1 to skip the parent row at index 0 of the group. The
				// parent's P becomes the integer average of its sub-steps, so 100, 100 and 0 give
				// 200 / 3 = 66. The parent is checked only when every sub-step is checked.
				for (int i = 1; i < parentItem.Group.Items.Count; i++)
				{
					ListViewItem item = parentItem.Group.Items[i];
					totalPercentage += (int)item.SubItems["P"].Tag;
					completed = completed && item.Checked;
				}
				parentItem.SubItems["P"].Tag = (int)(totalPercentage / (parentItem.Group.Items.Count - 1));
				parentItem.Checked = completed;
			}
		}
		/// <summary>
		/// Adds the sub-step row to the parent's group. The row is also shown in the list only when
		/// the parent is Open. The first sub-step turns a parent in the None state into Closed, so
		/// sub-steps start out hidden.
		/// </summary>
		public class NewSubStepEventArgs : SubStepChangedEventArgs
		{
			protected NewSubStepEventArgs(string parentKey, string key, string title, int progressPercentage, object userState)
				: base(parentKey, key, title, progressPercentage, userState)
			{
			}
			public NewSubStepEventArgs(string parentKey, string key, string title)
				: this(parentKey, key, title, 0, null)
			{
			}
			public override void UpdateListView(ListView list)
			{
				ListViewItem parentItem = list.Items[ParentKey];
				ListViewItem subItem = CreateItem();
				parentItem.Group.Items.Add(subItem);
				ProgressDisplayState parentState = (ProgressDisplayState)parentItem.Tag;
				if (parentState == ProgressDisplayState.None)
				{
					parentItem.Tag = parentState = ProgressDisplayState.Closed;
				}
				if (parentState == ProgressDisplayState.Open)
				{
					// Inserts the row directly after the preceding item of the same group. If the
					// parent is at list index 2 and this is the group's first sub-step, the
					// preceding item is the parent, so the row goes in at index 3.
					list.Items.Insert(subItem.Group.Items[subItem.Group.Items.IndexOf(subItem) - 1].Index + 1, subItem);
				}
			}
		}
		/// <summary>
		/// Sets the sub-step to 100 and checks it, and the inherited UpdateListView then recomputes
		/// the parent's average and checked state. This is how Init gets checked, since no
		/// StepCompletedEventArgs is ever sent for it.
		/// </summary>
		public class SubStepCompletedEventArgs : SubStepChangedEventArgs
		{
			protected SubStepCompletedEventArgs(string parentKey, string key, int progressPercentage, object userState)
				: base(parentKey, key, string.Empty, progressPercentage, userState)
			{
			}
			public SubStepCompletedEventArgs(string parentKey, string key)
				: this(parentKey, key, 100, null)
			{
			}
			protected override void UpdateItem(ListViewItem item)
			{
				base.UpdateItem(item);
				item.Checked = true;
			}
		}
		#endregion


		#region Schema tree processing classes
		/// <summary>
		/// Builds a column from an xs:element. msprop:vdbType must name a VistaDBType member, or
		/// Enum.Parse throws. msprop:description must be present.
		/// </summary>
		class SchemaColumn : ISchemaColumn
		{
			string _name;
			VistaDBType _type;
			string _desc;
			int _length;
			bool _nullable;
			string _seed = null;
			string _step = null;
			string _default = null;
			bool _defUpdate = false;

			public SchemaColumn(XmlNode columnNode, XmlDocument identityDom, XmlNamespaceManager namespaces)
			{
				this._name = columnNode.Attributes["name"].Value;
				string typeStr = columnNode.Attributes["msprop:vdbType"].Value;
				this._type = (VistaDBType)Enum.Parse(typeof(VistaDBType), typeStr);
				this._desc = columnNode.Attributes["msprop:description"].Value;
				this._length = 0;
				XmlNode sizeNode;
				if ((sizeNode = columnNode.SelectSingleNode("xs:simpleType/xs:restriction/xs:maxLength", namespaces)) != null)
				{
					this._length = int.Parse(sizeNode.Attributes["value"].Value);
				}
				// Text, NText and Image always get length 0, so any maxLength on them is ignored.
				// Length 0 also skips the length checks in HasValidSchema and AlterColumn.
				if (_type == VistaDBType.NText || _type == VistaDBType.Text || _type == VistaDBType.Image) 
				{
					this._length = 0;
				}
				// A column is nullable only when minOccurs parses to 0; a missing minOccurs means
				// not null, and a non-numeric value makes int.Parse throw.
				this._nullable = false;
				if (columnNode.Attributes["minOccurs"] != null)
				{
					this._nullable = int.Parse(columnNode.Attributes["minOccurs"].Value) == 0;
				}

				if (identityDom != null)
				{
					XmlNode identityNode;
					// The identity entry is matched by column name only, anywhere in the
					// identities document, and the first match supplies seed and step.
					if ((identityNode = identityDom.DocumentElement.SelectSingleNode("xs:element[@name='identities' and @msdata:IsDataSet='true']/xs:complexType/xs:choice/xs:element/xs:complexType/xs:sequence/xs:element[@name='" + this._name + "']", namespaces)) != null)
					{
						this._seed = identityNode.Attributes["msprop:seedExpression"].Value;
						this._step = identityNode.Attributes["msprop:stepExpression"].Value;
					}
				}
			}

			#region ISchemaColumn Members

			public string Name
			{
				get { return _name; }
			}
			public VistaDBType Type
			{
				get { return _type; }
			}
			public string Description
			{
				get { return _desc; }
			}
			public int MaxLength
			{
				get { return _length; }
			}
			public bool AllowNull
			{
				get { return _nullable; }
			}

			public bool IsIdentity
			{
				// A column counts as an identity only when both seed and step are non-empty.
				get { return !string.IsNullOrEmpty(this._seed) && !string.IsNullOrEmpty(this._step); }
			}
			public string IdentityStep
			{
				get { return this._step ?? string.Empty; }
			}
			public string IdentitySeed
			{
				get { return this._seed ?? string.Empty; }
			}

			public bool HasDefault
			{
				get { return !string.IsNullOrEmpty(this._default); }
			}
			public string DefaultExpression
			{
				get { return this._default; }
			}
			public bool UseDefaultInUpdate
			{
				get { return this._defUpdate; }
			}

			/// <summary>
			/// Adds the column, then its identity and default, and finally sets nullability and
			/// description through DefineColumnAttributes.
			/// </summary>
			public IVistaDBColumnAttributes CreateColumn(IVistaDBTableSchema tableSchema)
			{
				tableSchema.AddColumn(Name, Type, MaxLength);
				if (IsIdentity)
				{
					tableSchema.DefineIdentity(Name, IdentitySeed, IdentityStep);
				}

				if (HasDefault)
					tableSchema.DefineDefaultValue(Name, DefaultExpression, UseDefaultInUpdate, null);

				return tableSchema.DefineColumnAttributes(Name, AllowNull, false, false, false, null, Description);
			}

			/// <summary>
			/// Checks existence, identity presence, nullability and type. Length is compared only
			/// when MaxLength is above 0, and defaults are not checked.
			/// </summary>
			public bool HasValidSchema(IVistaDBTableSchema schema)
			{
				IVistaDBColumnAttributes column = schema[Name];
				if (column == null)
				{
					return false;
				}

				if (IsIdentity)
				{
					if (schema.Identities[Name] == null)
						return false;
				}

				if (!column.AllowNull.Equals(AllowNull))
				{
					return false;
				}
				if (!column.Type.Equals(Type))
				{
					return false;
				}
				if (MaxLength > 0)
				{
					if (!column.MaxLength.Equals(MaxLength))
					{
						return false;
					}
				}
				return true;
			}
			/// <summary>
			/// Called twice per converted table. With includeConstraints false, a missing column is
			/// added without attributes, nullability changes wait, and a newly added identity
			/// column is moved to position 0. The type and length change runs in both passes. The
			/// identity itself is defined only in the constraint pass, by which time the column
			/// already exists.
			/// </summary>
			public void AlterColumn(IVistaDBTableSchema schema, bool includeConstraints)
			{
				IVistaDBColumnAttributes column = schema[this.Name];
				if (column == null)
				{
					column = schema.AddColumn(this.Name, this.Type, this.MaxLength);
					if (includeConstraints)
					{
						schema.DefineColumnAttributes(this.Name, this.AllowNull, false, false, false, null, this.Description);
					}
					if (IsIdentity)
					{
						schema.AlterColumnOrder(this.Name, 0);
					}
				}
				else if (!column.AllowNull.Equals(this.AllowNull) && includeConstraints)
				{
					// Keeps the column's existing read-only, encrypted, packed, caption and
					// description settings while changing only nullability.
					column = schema.DefineColumnAttributes(this.Name, this.AllowNull, column.ReadOnly, column.Encrypted, column.Packed, column.Caption, column.Description);
				}

				if (!column.Type.Equals(this.Type) || 
					(this.MaxLength > 0 && !column.MaxLength.Equals(this.MaxLength)))
				{
					column = schema.AlterColumnType(this.Name, this.Type, this.MaxLength, 0);
				}

				if (includeConstraints && IsIdentity && schema.Identities[this.Name] == null)
				{
					schema.DefineIdentity(this.Name, this.IdentitySeed, this.IdentityStep);
				}
			}

			#endregion

			/// <summary>
			/// A non-identity column is never made one here. Passing an empty seed makes IsIdentity
			/// false from then on.
			/// </summary>
			public void UpdateIdentitySeed(string newSeed)
			{
				if (IsIdentity)
				{
					this._seed = newSeed;
				}
			}
		}
		/// <summary>
		/// Reads the name from the name attribute and the key expression from msprop:key. Indexes
		/// from msprop:indexes are neither primary nor unique; the subclasses below set those
		/// flags.
		/// </summary>
		public class SchemaIndex : ISchemaIndex
		{
			string _name;
			string _expression;
			bool _primary;
			bool _unique;

			protected SchemaIndex(XmlNode indexNode, bool isPrimary, bool isUnique)
			{
				this._name = indexNode.Attributes["name"].Value;
				this._expression = indexNode.Attributes["msprop:key"].Value;
				this._primary = isPrimary;
				this._unique = isUnique;
			}
			public SchemaIndex(XmlNode indexNode, XmlNamespaceManager namespaces)
				: this(indexNode, false, false)
			{
			}

			#region ISchemaIndex Members

			public string Name
			{
				get { return _name; }
			}

			public string Expression
			{
				get { return _expression; }
			}
			public bool IsPrimary
			{
				get { return _primary; }
			}
			public bool IsUnique
			{
				get { return _unique; }
			}

			public IVistaDBIndexInformation CreateIndex(IVistaDBTableSchema tableSchema)
			{
				return tableSchema.DefineIndex(Name, Expression, IsPrimary, IsUnique);
			}

			#endregion
		}
		public class SchemaPrimaryIndex : SchemaIndex
		{
			public SchemaPrimaryIndex(XmlNode indexNode, XmlNamespaceManager namespaces)
				: base(indexNode, true, true)
			{
			}
		}
		public class SchemaUniqueIndex : SchemaIndex
		{
			public SchemaUniqueIndex(XmlNode indexNode, XmlNamespaceManager namespaces)
				: base(indexNode, false, true)
			{
			}
		}
		/// <summary>
		/// The primary table is the first parsed table with an index whose name equals the keyref's
		/// refer attribute. If no table has such an index, PrimaryTable is null.
		/// </summary>
		public class SchemaRelationship : ISchemaRelationship
		{
			string _name;
			string _desc;
			List<string> _cols;
			ISchemaTable _table;

			public SchemaRelationship(XmlNode relNode, List<ISchemaTable> tables, XmlNamespaceManager namespaces)
			{
				this._name = relNode.Attributes["name"].Value;
				this._desc = relNode.Attributes["msprop:fk_description"].Value;
				string primaryKey = relNode.Attributes["refer"].Value;
				Predicate<ISchemaIndex> matchIndex = delegate(ISchemaIndex match) { return match.Name.Equals(primaryKey); };
				this._table = tables.Find(delegate(ISchemaTable match)
					{
						if (match.Indexes.Find(matchIndex) != null)
						{
							return true;
						}
						return false;
					}
				);
				this._cols = GetRelationColumnsFromXml(relNode, namespaces);
			}

			#region ISchemaRelationship Members

			public string Name
			{
				get { return _name; }
			}
			public string Description
			{
				get { return _desc; }
			}
			public ISchemaTable PrimaryTable
			{
				get { return _table; }
			}
			public List<string> Columns
			{
				get { return _cols; }
			}

			/// <summary>
			/// A regular index with this relationship's name is taken to mean the key exists, so it
			/// is dropped and recreated. Columns are joined with ";", so ["A","B"] becomes "A;B",
			/// and both integrity arguments are Cascade.
			/// </summary>
			public void CreateRelationship(IVistaDBTable table)
			{
				if (table.RegularIndexes[this.Name] != null)
				{
					table.DropForeignKey(this.Name);
				}
				table.CreateForeignKey(this.Name, string.Join(";", this.Columns.ToArray()), this.PrimaryTable.Name, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, this.Description);
			}

			#endregion
		}
		/// <summary>
		/// Identities and indexes arrive as XML text in msprop attributes and are parsed into
		/// separate documents. Those documents share the main document's NameTable, the one the
		/// namespace manager was built on.
		/// </summary>
		public class SchemaTable : ISchemaTable
		{
			string _name;
			List<ISchemaColumn> _cols;
			List<ISchemaIndex> _indexes;
			List<ISchemaRelationship> _rels;

			public SchemaTable(XmlNode tableNode, XmlNamespaceManager namespaces)
			{
				this._name = tableNode.Attributes["name"].Value;
				XmlDocument identityDom = null;
				if (tableNode.Attributes["msprop:identities"] != null)
				{
					identityDom = new XmlDocument(tableNode.OwnerDocument.NameTable);
					identityDom.LoadXml(tableNode.Attributes["msprop:identities"].Value);
				}
				this._cols = GetColumnsFromXML(tableNode, identityDom, namespaces);
				XmlDocument indexDom = null;
				if (tableNode.Attributes["msprop:indexes"] != null)
				{
					indexDom = new XmlDocument(tableNode.OwnerDocument.NameTable);
					indexDom.LoadXml(tableNode.Attributes["msprop:indexes"].Value);
				}
				this._indexes = GetIndexesFromXml(tableNode, indexDom, namespaces);
				this._rels = new List<ISchemaRelationship>();
			}

			#region ISchemaTable Members

			public string Name
			{
				get { return _name; }
			}
			public List<ISchemaColumn> Columns
			{
				get { return _cols; }
			}
			public List<ISchemaIndex> Indexes
			{
				get { return _indexes; }
			}
			public List<ISchemaRelationship> Relationships
			{
				get { return _rels; }
			}

			/// <summary>
			/// Defines all columns first and then all indexes on a new schema; the caller disposes
			/// the returned schema.
			/// </summary>
			public IVistaDBTableSchema GenerateNewTable(IVistaDBDatabase database)
			{
				IVistaDBTableSchema result = database.NewTable(Name);
				foreach (ISchemaColumn column in Columns)
				{
					column.CreateColumn(result);
				}
				foreach (ISchemaIndex index in Indexes)
				{
					index.CreateIndex(result);
				}
				return result;
			}

			/// <summary>
			/// The opened table is returned to the caller, who must dispose it.
			/// </summary>
			public IVistaDBTable CreateRelationships(IVistaDBDatabase database)
			{
				IVistaDBTable table = database.OpenTable(Name, true, false);
				foreach (var rel in Relationships)
				{
					rel.CreateRelationship(table);
				}
				return table;
			}

			/// <summary>
			/// Only columns are compared; indexes and relationships are not checked.
			/// </summary>
			public bool HasValidSchema(IVistaDBDatabase database)
			{
				using(IVistaDBTableSchema schema = database.TableSchema(this.Name))
				{
					foreach (ISchemaColumn column in Columns)
					{
						if(!column.HasValidSchema(schema))
						{
							return false;
						}
					}
				}

				return true;
			}
			/// <summary>
			/// Without constraints, only the final AlterTable applies the column changes. With
			/// constraints, the column changes are applied first, then indexes are defined on the
			/// same schema and applied by the second AlterTable. Index names do not collide because
			/// the pre-migrate step already dropped the old plain indexes.
			/// </summary>
			public void AlterTable(IVistaDBDatabase database, bool includeConstraints)
			{
				using (IVistaDBTableSchema schema = database.TableSchema(this.Name))
				{
					foreach (ISchemaColumn column in this.Columns)
					{
						column.AlterColumn(schema, includeConstraints);
					}

					if (includeConstraints)
					{
						database.AlterTable(this.Name, schema);

						foreach (var index in this.Indexes)
						{
							index.CreateIndex(schema);
						}
					}

					database.AlterTable(this.Name, schema);
				}
			}
			#endregion
		}
		#endregion
	}
}
