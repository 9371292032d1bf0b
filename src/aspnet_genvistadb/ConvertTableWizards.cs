namespace aspnet_genvistadb
{
    using System;
    using System.Collections.Generic;
    using VistaDB.DDA;

    /// <summary>
    /// Responsible for converting SQL detected application-specific tables into VistaDB tables.
    /// </summary>
    static class ConvertTableWizards
    {
        #region Constructors
        /// <summary>
        /// This static constructor registers the conversion methods and the conversion tests during static intialization.
        /// If you need to add additional custom methods or tests, add them here.
        /// </summary>
        static ConvertTableWizards()
        {
            // Each table is converted on its own. Relationship lookups read primary tables as they
            // are at that moment, so parent tables such as applications and users need to be
            // renumbered before their children.
            ConversionMethod = new Dictionary<string, ConvertTableMethod>();
            AddConversionMethod(new ConvertTableMethod(AspNet_Applications));
            AddConversionMethod(new ConvertTableMethod(AspNet_Users));
            AddConversionMethod(new ConvertTableMethod(AspNet_Roles));
            AddConversionMethod(new ConvertTableMethod(AspNet_UsersInRoles));
            AddConversionMethod(new ConvertTableMethod(AspNet_Membership));
            AddConversionMethod(new ConvertTableMethod(AspNet_Profile));

            ConversionTest = new Dictionary<string, ConvertTableTestMethod>();
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_Applications));
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_Users));
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_Roles));
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_UsersInRoles));
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_Membership));
            AddConversionTest(new ConvertTableTestMethod(Test_AspNet_Profile));
        }

        private static void AddConversionMethod(ConvertTableMethod method)
        {
            // The key is the lower-cased method name, for example "aspnet_users", so lookups by
            // table name are case-insensitive. Adding two methods with the same name throws.
            ConversionMethod.Add(method.Method.Name.ToLowerInvariant(), method);
        }

        private static void AddConversionTest(ConvertTableTestMethod method)
        {
            // The "test_" prefix is removed so each test shares the key of its conversion method.
            // Example: Test_AspNet_Roles maps to "aspnet_roles".
            string testName = method.Method.Name.ToLowerInvariant();
            if (testName.StartsWith("test_"))
                testName = testName.Substring(5);

            ConversionTest.Add(testName, method);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// This method assigns values to the Identity row(s).
        /// </summary>
        /// <param name="table">Target table schema information</param>
        /// <param name="row">Current row</param>
        /// <param name="database">Target database</param>
        /// <param name="context">A persisted dictionary that can be used to store migration information previously derived or requiring subsequent table or row iterations to complete.</param>
        private static bool IdentifyRow(ISchemaTable table, IVistaDBRow row, IVistaDBDatabase database, IDictionary<string, object> context)
        {
            ISchemaColumn identityColumn = null;
            // The identity column is looked up once per table and cached, null included, so tables
            // without an identity are not searched again for each row.
            if (!context.ContainsKey(table.Name + "_identity"))
            {
                foreach (var col in table.Columns)
                {
                    if (col.IsIdentity)
                    {
                        identityColumn = col;
                        break;
                    }
                }
                context.Add(table.Name + "_identity", identityColumn);
            }
            else
            {
                identityColumn = (ISchemaColumn)context[table.Name + "_identity"];
            }

            if (identityColumn != null)
            {
                // The seed stored in the schema is the next value to hand out. It is advanced
                // after each row, so rows are renumbered in scan order from the seed. Example:
                // seed 1, step 1 gives 1, 2, 3 and leaves the seed at 4. Both strings must parse
                // as long or this throws.
                long seed = long.Parse(identityColumn.IdentitySeed);
                long step = long.Parse(identityColumn.IdentityStep);
                row[identityColumn.Name].Value = seed;
                seed += step;
                identityColumn.UpdateIdentitySeed(seed.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method assigns GUID values to the identity row(s) and synchronizes them with any references to the identity GUID.
        /// </summary>
        /// <param name="table">Target table schema information</param>
        /// <param name="row">Current row</param>
        /// <param name="database">Target database</param>
        /// <param name="context">A persisted dictionary that can be used to store migration information previously derived or requiring subsequent table or row iterations to complete.</param>
        private static bool SyncReltationshipByGuid(ISchemaTable table, IVistaDBRow row, IVistaDBDatabase database, IDictionary<string, object> context)
        {
            bool returnResult = false;

            foreach (var rel in table.Relationships)
            {
                IVistaDBTable primaryTable;
                // Primary tables are opened once per conversion and cached in the context.
                // CleanupRelationshipSyncContext closes them when the scan finishes.
                if (!context.ContainsKey(table.Name + "_relTable_" + rel.PrimaryTable.Name))
                {
                    primaryTable = database.OpenTable(rel.PrimaryTable.Name, true, true);
                    context.Add(table.Name + "_relTable_" + rel.PrimaryTable.Name, primaryTable);
                }
                else
                {
                    primaryTable = (IVistaDBTable)context[table.Name + "_relTable_" + rel.PrimaryTable.Name];
                }

                IVistaDBColumn[] rowIdCols = new IVistaDBColumn[rel.Columns.Count];
                IVistaDBColumn[] guidCols = new IVistaDBColumn[rel.Columns.Count];
                string[] otherCols = new string[rel.Columns.Count];

                for (int index = 0; index < rowIdCols.Length; index++)
                {
                    // Each relationship column is a RowId column on this table. It is paired with
                    // an Id column of the same base name, which holds the GUID carried over from
                    // the source. Example: "UserRowId" becomes "UserId". The GUID is looked up in
                    // the primary table and its renumbered key is copied into the RowId column.
                    string otherCol = rel.Columns[index].Replace("RowId", "Id");
                    otherCols[index] = otherCol;
                    // rowIdCols and guidCols hold columns of the current row, so assigning to
                    // rowIdCols later writes the new key into this row.
                    rowIdCols[index] = row[rel.Columns[index]];
                    guidCols[index] = row[otherCol];

                }

                // The temporary index is named per table and per lookup column set, so it is built
                // once and reused for every row.
                string indexName = table.Name + "_Lookup_" + string.Join("_", otherCols);

                if (primaryTable.TemporaryIndexes[indexName] == null)
                {
                    primaryTable.CreateTemporaryIndex(indexName, string.Join(";", otherCols), false);
                }

                primaryTable.ActiveIndex = indexName;
                IVistaDBRow key = primaryTable.CurrentKey;
                key.InitTop();

                for (int index = 0; index < guidCols.Length; index++)
                {
                    key[guidCols[index].Name].Value = guidCols[index].Value;
                }

                // When no primary row matches the GUID, the RowId columns are left unchanged and
                // that relationship adds no change.
                if (primaryTable.Find(key, indexName, false, false))
                {
                    for (int index = 0; index < rowIdCols.Length; index++)
                    {
                        // The value is read from the primary-table column with the same name as
                        // the local RowId column. So the primary table must carry a column of that
                        // name, normally its renumbered identity.
                        rowIdCols[index].Value = primaryTable.CurrentRow[rowIdCols[index].Name].Value;
                    }

                    returnResult = true;
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Cleans up any open VistaDB resources held on behalf of the conversion context information.
        /// </summary>
        /// <param name="context">A persisted dictionary that can be used to store migration information previously derived or requiring subsequent table or row iterations to complete.</param>
        private static void CleanupRelationshipSyncContext(IDictionary<string, object> context)
        {
            // Only values that are tables are closed. Other cached entries, such as schema columns
            // and lists, are ignored.
            foreach (var item in context.Values)
            {
                IVistaDBTable dbTable = item as IVistaDBTable;
                if (dbTable != null && !dbTable.IsClosed)
                {
                    dbTable.Close();
                }
            }
        }

        /// <summary>
        /// This method transforms the binary string table design of ASP.NET 2.0 Profiles into a fully normalized design.  This should be preceeded by a call to Test_AspNet_Profile_NeedsSqlConvert.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="row">Instance of VistaDBRow for the current iteration.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        /// <param name="context">A persisted dictionary that can be used to store migration information previously derived or requiring subsequent table or row iterations to complete.</param>
        private static bool NormalizeSqlProperty(ISchemaTable table, IVistaDBRow row, IVistaDBDatabase database, IDictionary<string, object> context)
        {
            bool returnResult = false;
            var sqlNames = (IDictionary<string, ISchemaColumn>)context["SqlNames"];
            IList<ProfileProperty> properties;
            if (!context.ContainsKey("NewProperties"))
            {
                properties = new List<ProfileProperty>();
                context["NewProperties"] = properties;
            }
            else
            {
                properties = (IList<ProfileProperty>)context["NewProperties"];
            }

            string colNameColumn = null;
            if (!context.ContainsKey("PropertyName"))
            {
                foreach (string name in sqlNames.Keys)
                {
                    if (name.EndsWith("Names"))
                    {
                        colNameColumn = name;
                        break;
                    }
                }
                context["PropertyName"] = colNameColumn;
            }
            else
            {
                colNameColumn = (string)context["PropertyName"];
            }

            string colStringColumn = null;
            if (!context.ContainsKey("StringName"))
            {
                foreach (string name in sqlNames.Keys)
                {
                    if (name.EndsWith("sString"))
                    {
                        colStringColumn = name;
                        break;
                    }
                }
                context["StringName"] = colStringColumn;
            }
            else
            {
                colStringColumn = (string)context["StringName"];
            }

            string colBinaryColumn = null;
            if (!context.ContainsKey("BinaryName"))
            {
                foreach (string name in sqlNames.Keys)
                {
                    if (name.EndsWith("sBinary"))
                    {
                        colBinaryColumn = name;
                        break;
                    }
                }
                context["BinaryName"] = colBinaryColumn;
            }
            else
            {
                colBinaryColumn = (string)context["BinaryName"];
            }

            if (!string.IsNullOrEmpty(colNameColumn) && !string.IsNullOrEmpty(colStringColumn) && !string.IsNullOrEmpty(colBinaryColumn))
            {
                IVistaDBColumn propNameCol = row[colNameColumn];
                IVistaDBColumn propStringCol = row[colStringColumn];
                IVistaDBColumn propBinaryCol = row[colBinaryColumn];
                if (propNameCol != null && propStringCol != null && propBinaryCol != null && !propNameCol.IsNull)
                {
                    string[] propNames = ((string)propNameCol.Value).Split(':');
                    string propString = (string)propStringCol.Value;
                    byte[] propBinary = (byte[])propBinaryCol.Value;

                    // The packed columns are cleared before the new columns are filled. That way
                    // the row no longer carries the packed form when it is posted, and those
                    // columns are dropped afterwards.
                    propNameCol.Value = null;
                    propStringCol.Value = null;
                    propBinaryCol.Value = null;
                    returnResult = true;

                    // Packed names are groups of four, name:type:start:length. Example
                    // "Color:S:0:3:Age:S:3:2" gives Color = chars 0..2 and Age = chars 3..4 of the
                    // value string. A trailing group with fewer than four parts is ignored.
                    for (int offset = 0; (offset + 3) < propNames.Length; offset += 4)
                    {
                        string name = propNames[offset];
                        int start = Int32.Parse(propNames[offset + 2]);
                        int len = Int32.Parse(propNames[offset + 3]);

                        string value = null;
                        byte[] data = null;

                        // Only "S" and "B" types with a non-negative start and a positive length
                        // yield data. Any other entry, or a zero length, stores null for both
                        // value and data. A start or length past the end of the string or byte
                        // array throws.
                        if (propNames[offset + 1].Equals("S") && (start >= 0) && (len > 0))
                        {
                            value = (propString.Substring(start, len));
                        }
                        else if (propNames[offset + 1].Equals("B") && (start >= 0) && (len > 0))
                        {
                            data = new byte[len];
                            Buffer.BlockCopy(propBinary, start, data, 0, len);
                        }

                        // The first property reuses the current row, so its key stays in place.
                        // Every later property is queued and inserted as a new row after the scan
                        // ends. Inserting during the scan would move the cursor of the table being
                        // walked.
                        if (offset > 0)
                        {
                            Dictionary<string, object> cols = new Dictionary<string, object>();
                            for (int index = 0; index < row.Count; index++)
                            {
                                var column = row[index];
                                // Both the packed column names and the new column names are left
                                // out of the copied values. Only key and other columns go to the
                                // queued row, and createNormalizedProperties writes name, value
                                // and data itself.
                                if (!column.Name.Equals(colNameColumn) && !column.Name.Equals(sqlNames[colNameColumn].Name) &&
                                    !column.Name.Equals(colStringColumn) && !column.Name.Equals(sqlNames[colStringColumn].Name) &&
                                    !column.Name.Equals(colBinaryColumn) && !column.Name.Equals(sqlNames[colBinaryColumn].Name))
                                {
                                    cols.Add(column.Name, column.Value);
                                }
                            }

                            properties.Add(new ProfileProperty(name, value, data, cols));
                        }
                        else
                        {
                            row[sqlNames[colNameColumn].Name].Value = name;
                            row[sqlNames[colStringColumn].Name].Value = value;
                            row[sqlNames[colBinaryColumn].Name].Value = data;
                        }
                    }
                }
            }

            // This returns true whenever the row was rewritten, so the caller posts it even if
            // SyncReltationshipByGuid reported no change.
            return returnResult;
        }

        /// <summary>
        /// This method creates new child table rows in the case where the binary from a previous SQL provider formatted profile needed more rows than the previous primary key index contained.
        /// It creates new rows as a "continuation" of any previous rows.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="dbTable">Instance of IVistaDBTable for the destination.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        /// <param name="context">A persisted dictionary that can be used to store migration information previously derived or requiring subsequent table or row iterations to complete.</param>
        private static int createNormalizedProperties(ISchemaTable table, IVistaDBTable dbTable, IVistaDBDatabase database, IDictionary<string, object> context)
        {
            int returnResult = 0;
            var sqlNames = (IDictionary<string, ISchemaColumn>)context["SqlNames"];

            string colNameColumn = null;
            if (context.ContainsKey("PropertyName"))
            {
                colNameColumn = (string)context["PropertyName"];
            }

            string colStringColumn = null;
            if (context.ContainsKey("StringName"))
            {
                colStringColumn = (string)context["StringName"];
            }

            string colBinaryColumn = null;
            if (context.ContainsKey("BinaryName"))
            {
                colBinaryColumn = (string)context["BinaryName"];
            }

            if (context.ContainsKey("NewProperties"))
            {
                var props = (IList<ProfileProperty>)context["NewProperties"];
                foreach (var prop in props)
                {
                    dbTable.Insert();
                    IVistaDBRow row = dbTable.CurrentRow;
                    row[sqlNames[colNameColumn].Name].Value = prop.Name;
                    row[sqlNames[colStringColumn].Name].Value = prop.Value;
                    row[sqlNames[colBinaryColumn].Name].Value = prop.Data;

                    foreach (var columnName in prop.OtherColumns.Keys)
                    {
                        row[columnName].Value = prop.OtherColumns[columnName];
                    }

                    // Assigning the row back before Post is how the values reach the table, as in
                    // the other conversion loops.
                    dbTable.CurrentRow = row;
                    dbTable.Post();
                    returnResult++;
                }
            }

            // The rows inserted here are added to the count reported by AspNet_Profile.
            return returnResult;
        }
        #endregion

        #region Conversion Tests
        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_Applications(ISchemaTable table, IVistaDBDatabase database)
        {
            return (!table.HasValidSchema(database));
        }

        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_Users(ISchemaTable table, IVistaDBDatabase database)
        {
            return (!table.HasValidSchema(database));
        }

        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_Roles(ISchemaTable table, IVistaDBDatabase database)
        {
            return (!table.HasValidSchema(database));
        }

        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_UsersInRoles(ISchemaTable table, IVistaDBDatabase database)
        {
            return (!table.HasValidSchema(database));
        }

        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_Membership(ISchemaTable table, IVistaDBDatabase database)
        {
            return (!table.HasValidSchema(database));
        }

        /// <summary>
        /// Indicates whether the target table needs to be converted.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static bool Test_AspNet_Profile(ISchemaTable table, IVistaDBDatabase database)
        {
            // A profile table is converted even if its schema is valid, as long as packed property
            // columns are still present.
            return (!table.HasValidSchema(database) || Test_AspNet_Profile_NeedsSqlConvert(table, database));
        }
        #endregion

        #region Conversion Methods
        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_Applications(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            Dictionary<string, object> context = new Dictionary<string, object>();
            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    if (IdentifyRow(table, row, database, context))
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_Users(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            Dictionary<string, object> context = new Dictionary<string, object>();
            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    bool changed = IdentifyRow(table, row, database, context);
                    changed = SyncReltationshipByGuid(table, row, database, context) || changed;
                    if (changed)
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }

                CleanupRelationshipSyncContext(context);
            }

            return returnResult;
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_Roles(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            Dictionary<string, object> context = new Dictionary<string, object>();
            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    bool changed = IdentifyRow(table, row, database, context);
                    changed = SyncReltationshipByGuid(table, row, database, context) || changed;
                    if (changed)
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }

                CleanupRelationshipSyncContext(context);
            }

            return returnResult;
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_UsersInRoles(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            Dictionary<string, object> context = new Dictionary<string, object>();
            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    bool changed = IdentifyRow(table, row, database, context);
                    changed = SyncReltationshipByGuid(table, row, database, context) || changed;
                    if (changed)
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }

                CleanupRelationshipSyncContext(context);
            }

            return returnResult;
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_Membership(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            Dictionary<string, object> context = new Dictionary<string, object>();
            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    bool changed = IdentifyRow(table, row, database, context);
                    changed = SyncReltationshipByGuid(table, row, database, context) || changed;
                    if (changed)
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }

                CleanupRelationshipSyncContext(context);
            }

            return returnResult;
        }

        /// <summary>
        /// Maps the profile property columns to the names of their ASP.NET 2.0-style counterparts.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        private static IDictionary<string, ISchemaColumn> AspNet_Profile_GetConvertColumns(ISchemaTable table)
        {
            Dictionary<string, ISchemaColumn> returnResult = new Dictionary<string, ISchemaColumn>();
            foreach (var col in table.Columns)
            {
                // Every column starting with "Property" maps to a packed-style name. Example:
                // PropertyValueString maps to PropertyValuesString, and PropertyName maps to
                // PropertyNames. The key is the packed column name and the value is the new
                // column.
                if (col.Name.StartsWith("Property"))
                {
                    string analog = col.Name;
                    if (analog.Contains("Value"))
                    {
                        analog = analog.Replace("Value", "Values");
                    }
                    else
                    {
                        analog = analog + "s";
                    }

                    returnResult.Add(analog, col);
                }
            }

            return returnResult;
        }

        /// <summary>
        /// This method detects whether the target database profile table appears to contain ASP.NET 2.0-style profile property names and values as
        /// strings and BLOBS.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        /// <returns>true if the table contains ASP.NET 2.0-style properties, otherwise false.</returns>
        private static bool Test_AspNet_Profile_NeedsSqlConvert(ISchemaTable table, IVistaDBDatabase database)
        {
            return (Test_AspNet_Profile_NeedsSqlConvert(table, database, AspNet_Profile_GetConvertColumns(table)));
        }

        /// <summary>
        /// This method detects whether the target database profile table appears to contain ASP.NET 2.0-style profile property names and values as
        /// strings and BLOBS.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        /// <param name="sqlNames">A dictionary containing know columns with ASP.NET 2.0-style profile properties and values.</param>
        /// <returns>true if the table contains ASP.NET 2.0-style properties, otherwise false.</returns>
        private static bool Test_AspNet_Profile_NeedsSqlConvert(ISchemaTable table, IVistaDBDatabase database, IDictionary<string, ISchemaColumn> sqlNames)
        {
            using (IVistaDBTableSchema ts = database.TableSchema(table.Name))
            {
                foreach (string col in sqlNames.Keys)
                {
                    // A single packed column being present in the destination is enough to trigger
                    // normalization.
                    if (ts[col] != null)
                    {
                        return (true);
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="table">Instance of ISchemaTable from the migration framework.</param>
        /// <param name="database">Instance of VistaDBDatabase for the destination.</param>
        private static int AspNet_Profile(ISchemaTable table, IVistaDBDatabase database)
        {
            int returnResult = 0;
            IDictionary<string, ISchemaColumn> sqlNames = AspNet_Profile_GetConvertColumns(table);
            bool sqlConvert = Test_AspNet_Profile_NeedsSqlConvert(table, database, sqlNames);

            Dictionary<string, object> context = new Dictionary<string, object>();
            context.Add("SqlNames", sqlNames);

            using (IVistaDBTable dbTable = database.OpenTable(table.Name, true, false))
            {
                dbTable.First();
                while (!dbTable.EndOfTable)
                {
                    IVistaDBRow row = dbTable.CurrentRow;
                    // Profile rows get no identity renumbering, only their GUID references are
                    // resynced.
                    bool changed = SyncReltationshipByGuid(table, row, database, context);
                    if (sqlConvert)
                    {
                        changed = NormalizeSqlProperty(table, row, database, context) || changed;
                    }

                    if (changed)
                    {
                        dbTable.CurrentRow = row;
                        dbTable.Post();
                        returnResult++;
                    }
                    dbTable.Next();
                }

                // Lookup tables are closed before the new property rows are inserted, while
                // dbTable stays open for those inserts.
                CleanupRelationshipSyncContext(context);
                if (sqlConvert)
                {
                    returnResult += createNormalizedProperties(table, dbTable, database, context);
                }
            }

            // The packed columns are dropped only after every row and queued property has been
            // written. The schema is reopened because dbTable has already been disposed.
            if (sqlConvert)
            {
                using (IVistaDBTableSchema ts = database.TableSchema(table.Name))
                {
                    foreach (string col in sqlNames.Keys)
                    {
                        ts.DropColumn(col);
                    }

                    database.AlterTable(table.Name, ts);
                }
            }

            return returnResult;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Holds all the "ConvertTableMethods", which are responsible for converting a table.
        /// </summary>
        public readonly static Dictionary<string, ConvertTableMethod> ConversionMethod;

        /// <summary>
        /// Holds all the "ConvertTableTests", which tests for whether we need to convert this table or not.
        /// </summary>
        public readonly static Dictionary<string, ConvertTableTestMethod> ConversionTest;
        #endregion

        /// <summary>
        /// Holds one unpacked property, plus copies of the row's other column values, until it can
        /// be inserted as its own row.
        /// </summary>
        private class ProfileProperty
        {
            private string _name;
            private string _value;
            private byte[] _data;
            private IDictionary<string, object> _cols;

            public ProfileProperty(string name, string value, byte[] data, IDictionary<string, object> otherColumns)
            {
                _name = name;
                _value = value;
                _data = data;
                _cols = otherColumns;
            }

            public string Name
            {
                get { return _name; }
            }

            public string Value
            {
                get { return _value; }
            }

            public byte[] Data
            {
                get { return _data; }
            }

            public IDictionary<string, object> OtherColumns
            {
                get { return _cols; }
            }
        }
    }
}
