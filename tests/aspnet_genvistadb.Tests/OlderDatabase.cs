/*
 * Builds an older-design database file in a fixed order of helper calls. Table creates each table
 * with its primary key, Index adds an extra index, and Rows inserts values. ForeignKey adds the
 * cascading constraints only after every table exists and holds its rows. The GUID fields are
 * shared by every Write, and because rows are inserted in a fixed order, the upgrade tests can
 * predict the row id that each GUID becomes.
 */
using System;
using System.Linq;
using VistaDB;
using VistaDB.DDA;

namespace aspnet_genvistadb.Tests
{
    /// <summary>
    /// Writes, through the engine, a file whose tables are in their older design: GUID keys and
    /// references only, IsAnonymous as a number, and aspnet_Profile with its packed property
    /// columns. It holds two applications, three users spread over both, two roles, users in
    /// roles, memberships and packed profiles. A user3Application that no application has leaves
    /// that user orphaned.
    /// </summary>
    static class OlderDatabase
    {
        /// <summary>
        /// These are created once, when the class is first used, and reused by every file written
        /// during the test run.
        /// </summary>
        public static readonly Guid App1 = Guid.NewGuid(), App2 = Guid.NewGuid();
        public static readonly Guid User1 = Guid.NewGuid(), User2 = Guid.NewGuid(), User3 = Guid.NewGuid();
        public static readonly Guid Role1 = Guid.NewGuid(), Role2 = Guid.NewGuid();

        public static void Write(string file, bool withMembership = true, Guid? user3Application = null)
        {
            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (var db = dda.CreateDatabase(file, true, null, 4, 0, false))
            {
                // For example, "Description NVarChar 256 null" is an NVarChar column of length 256
                // that allows null.
                Table(db, "aspnet_Applications", "ApplicationId", "ApplicationId UniqueIdentifier", "ApplicationName NVarChar 256", "LoweredApplicationName NVarChar 256", "Description NVarChar 256 null");
                Index(db, "aspnet_Applications", "LoweredApplicationName");
                // Only the named columns get these values; Rows fills LoweredApplicationName,
                // which is NOT NULL, and leaves the nullable Description empty.
                Rows(db, "aspnet_Applications", "ApplicationId;ApplicationName", new object[] { App1, "A1" }, new object[] { App2, "A2" });

                Table(db, "aspnet_Users", "UserId", "UserId UniqueIdentifier", "ApplicationId UniqueIdentifier", "UserName NVarChar 256", "LoweredUserName NVarChar 256", "MobileAlias NVarChar 16 null", "IsAnonymous Int", "LastActivityDate DateTime");
                Index(db, "aspnet_Users", "ApplicationId;LoweredUserName");
                // User 1 is in App2, user 2 is in App1, and user 3 is in App2 unless an
                // application is given. IsAnonymous is stored as Int 0 or 1, which the upgrade
                // reads back as False or True.
                Rows(db, "aspnet_Users", "UserId;ApplicationId;UserName;IsAnonymous", new object[] { User1, App2, "U1", 0 }, new object[] { User2, App1, "U2", 1 }, new object[] { User3, user3Application ?? App2, "U3", 0 });

                Table(db, "aspnet_Roles", "RoleId", "RoleId UniqueIdentifier", "ApplicationId UniqueIdentifier", "RoleName NVarChar 256", "LoweredRoleName NVarChar 256", "Description NVarChar 256 null");
                Rows(db, "aspnet_Roles", "RoleId;ApplicationId;RoleName", new object[] { Role1, App1, "R1" }, new object[] { Role2, App2, "R2" });

                // The primary key is composite, so the index expression lists both columns joined
                // by ';'.
                Table(db, "aspnet_UsersInRoles", "UserId;RoleId", "UserId UniqueIdentifier", "RoleId UniqueIdentifier");
                Rows(db, "aspnet_UsersInRoles", "UserId;RoleId", new object[] { User3, Role2 }, new object[] { User2, Role1 });

                // Passing false leaves out both aspnet_Membership and its foreign key, so the
                // upgrade has a table to create.
                if (withMembership)
                {
                    Table(db, "aspnet_Membership", "UserId", "UserId UniqueIdentifier", "ApplicationId UniqueIdentifier", "Password NVarChar 128", "PasswordFormat Int", "PasswordSalt NVarChar 128",
                        "MobilePIN NVarChar 16 null", "Email NVarChar 256 null", "LoweredEmail NVarChar 256 null", "PasswordQuestion NVarChar 256 null", "PasswordAnswer NVarChar 128 null",
                        "IsApproved Bit", "IsLockedOut Bit", "CreateDate DateTime", "LastLoginDate DateTime", "LastPasswordChangedDate DateTime", "LastLockoutDate DateTime",
                        "FailedPasswordAttemptCount Int", "FailedPasswordAttemptWindowStart DateTime", "FailedPasswordAnswerAttemptCount Int", "FailedPasswordAnswerAttemptWindowStart DateTime", "Comment NText null");
                    Rows(db, "aspnet_Membership", "UserId;ApplicationId", new object[] { User2, App1 }, new object[] { User1, App2 });
                }

                Table(db, "aspnet_Profile", "UserId", "UserId UniqueIdentifier", "PropertyNames NText null", "PropertyValuesString NText null", "PropertyValuesBinary Image null", "LastUpdatedDate DateTime");
                // Each PropertyNames entry gives a name, S for the string values or B for the
                // binary values, a start, and a length. For user 3, "Color:S:0:3:" takes "Red"
                // from the string values and "Photo:B:0:2:" takes the bytes {1, 2}. User 1 has no
                // binary values, so that nullable column stays null.
                Rows(db, "aspnet_Profile", "UserId;PropertyNames;PropertyValuesString;PropertyValuesBinary",
                    new object[] { User3, "Color:S:0:3:Photo:B:0:2:", "Red", new byte[] { 1, 2 } }, new object[] { User1, "Age:S:0:2:", "42", null });

                // When user 3 points at no application, this key is skipped, so the orphaned row
                // does not violate it.
                if (user3Application == null)
                    ForeignKey(db, "aspnet_Users", "ApplicationId", "aspnet_Applications");
                ForeignKey(db, "aspnet_Roles", "ApplicationId", "aspnet_Applications");
                ForeignKey(db, "aspnet_UsersInRoles", "UserId", "aspnet_Users");
                ForeignKey(db, "aspnet_UsersInRoles", "RoleId", "aspnet_Roles");
                if (withMembership)
                    ForeignKey(db, "aspnet_Membership", "UserId", "aspnet_Users");
                ForeignKey(db, "aspnet_Profile", "UserId", "aspnet_Users");
            }
        }

        /// <summary>
        /// A column is "Name Type [length] [null]".
        /// </summary>
        static void Table(IVistaDBDatabase db, string name, string primaryKey, params string[] columns)
        {
            // The schema holds columns and an index until CreateTable builds the table from it.
            using (var schema = db.NewTable(name))
            {
                foreach (string[] part in columns.Select(c => c.Split(' ')))
                {
                    // The third word is a length only when it is not "null", so "Comment NText
                    // null" and "UserId UniqueIdentifier" both get length 0, while "MobileAlias
                    // NVarChar 16 null" gets 16.
                    schema.AddColumn(part[0], (VistaDBType)Enum.Parse(typeof(VistaDBType), part[1]), part.Length > 2 && part[2] != "null" ? int.Parse(part[2]) : 0);
                    // The column allows null only when its last word is "null".
                    schema.DefineColumnAttributes(part[0], part.Last() == "null", false, false, false, null, null);
                }
                // The key's index is always named "PK_" plus the table name, and both flags are
                // set so that it is the primary and unique index.
                schema.DefineIndex("PK_" + name, primaryKey, true, true);
                // CreateTable returns the opened table, which is closed at once, since rows are
                // added later through OpenTable.
                db.CreateTable(schema, true, false).Dispose();
            }
        }

        /// <summary>
        /// Reads the table's current schema, adds a non-unique index named after the table, and
        /// writes the change back. The upgrade test later expects this index to be replaced, with
        /// only the four new names left.
        /// </summary>
        static void Index(IVistaDBDatabase db, string table, string expression)
        {
            using (var schema = db.TableSchema(table))
            {
                schema.DefineIndex(table + "_Index", expression, false, false);
                db.AlterTable(table, schema);
            }
        }

        /// <summary>
        /// Inserts rows with the named columns' values; every other NOT NULL column gets a value
        /// of its type.
        /// </summary>
        static void Rows(IVistaDBDatabase db, string table, string columns, params object[][] rows)
        {
            // The values in each object[] must follow this order, because a column's value is
            // taken from the position of its name.
            string[] names = columns.Split(';');
            using (var schema = db.TableSchema(table))
            using (var t = db.OpenTable(table, true, false))
            {
                foreach (object[] values in rows)
                {
                    t.Insert();
                    var row = t.CurrentRow;
                    // Walks every column of the new row, not just the named ones, so that NOT NULL
                    // columns are also filled.
                    for (int i = 0; i < row.Count; i++)
                    {
                        int given = Array.IndexOf(names, row[i].Name);
                        if (given >= 0)
                            row[i].Value = values[given];
                        else if (!schema[row[i].Name].AllowNull)
                            row[i].Value = schema[row[i].Name].Type == VistaDBType.DateTime ? (object)new DateTime(2020, 1, 1) : schema[row[i].Name].Type == VistaDBType.Bit ? (object)false : 0;
                    }
                    t.CurrentRow = row;
                    t.Post();
                }
            }
        }

        /// <summary>
        /// The key is named "FK_&lt;table&gt;_&lt;primaryTable&gt;", and Cascade is given for both
        /// of its integrity rules.
        /// </summary>
        static void ForeignKey(IVistaDBDatabase db, string table, string column, string primaryTable)
        {
            using (var t = db.OpenTable(table, true, false))
                t.CreateForeignKey("FK_" + table + "_" + primaryTable, column, primaryTable, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
        }
    }
}
