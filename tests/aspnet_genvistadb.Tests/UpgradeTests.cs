/*
 * Writes older files with OlderDatabase, runs Upgrade through the wizard, and reads the tables
 * back with Read. Together these show that GUID keys became row ids numbered in insert order, that
 * references and data were carried over, and that packed profiles were split into one row per
 * property. Other tests show that a missing table is created with its foreign keys, and that a
 * file already in the current design is only scanned: its bytes stay the same and no .bak is
 * written.
 */
using System;
using System.IO;
using System.Linq;
using VistaDB;
using VistaDB.DDA;
using Xunit;

namespace aspnet_genvistadb.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void UpgradeConvertsAnOlderFileAndKeepsItsData()
        {
            string file = WizardRun.TempFile();
            OlderDatabase.Write(file);
            Assert.Equal("Completed...", Upgrade(file));

            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (var db = dda.OpenDatabase(file, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null))
            {
                // Row ids follow insert order, so App1 becomes 1 and App2 becomes 2.
                Assert.Equal(new[] { "1|A1", "2|A2" }, Read(db, "aspnet_Applications", "ApplicationRowId;ApplicationName"));
                // U1 was in App2, so its ApplicationRowId is 2; its stored IsAnonymous of 1 comes
                // back as True.
                Assert.Equal(new[] { "1|2|U1|False", "2|1|U2|True", "3|2|U3|False" }, Read(db, "aspnet_Users", "UserRowId;ApplicationRowId;UserName;IsAnonymous"));
                Assert.Equal(new[] { "1|1|R1", "2|2|R2" }, Read(db, "aspnet_Roles", "RoleRowId;ApplicationRowId;RoleName"));
                // The rows keep their order, and each GUID is replaced by its row id: User3 with
                // Role2 gives "3|2".
                Assert.Equal(new[] { "3|2", "2|1" }, Read(db, "aspnet_UsersInRoles", "UserRowId;RoleRowId"));
                Assert.Equal(new[] { "2|1", "1|2" }, Read(db, "aspnet_Membership", "UserRowId;ApplicationRowId"));
                // Each packed property becomes its own row. User 3's Color comes from the string
                // values, and Photo's bytes {1, 2} print as "01-02".
                Assert.Equal(new[] { "3|Color|Red|null", "1|Age|42|null", "3|Photo|null|01-02" }, Read(db, "aspnet_Profile", "UserRowId;PropertyName;PropertyValueString;PropertyValueBinary"));

                using (var schema = db.TableSchema("aspnet_Users"))
                {
                    // Three users were copied, so the identity continues from 4.
                    Assert.Equal("4", schema.Identities["UserRowId"].SeedExpression);
                    Assert.False(schema["UserRowId"].AllowNull);
                }
                using (var schema = db.TableSchema("aspnet_Profile"))
                    Assert.Null(schema["PropertyNames"]);
                using (var table = db.OpenTable("aspnet_Users", false, true))
                    Assert.Equal(new[] { "FK_aspnet_Users_aspnet_Applications", "IX_aspnet_Users_ApplicationRowId_LoweredUserName", "PK_aspnet_Users", "UQ_aspnet_Users_UserId" }, table.RegularIndexes.Select(i => i.Name).OrderBy(n => n));
                using (var table = db.OpenTable("aspnet_Profile", false, true))
                    Assert.Equal("UserRowId;PropertyName", table.RegularIndexes["PK_aspnet_Profile"].Expression);
            }
            // A successful conversion leaves a .bak file beside the database.
            Assert.True(File.Exists(file + ".bak"));
        }

        [Fact]
        public void UpgradeCreatesATableThatTheOlderFileLacks()
        {
            string file = WizardRun.TempFile();
            // Without aspnet_Membership in the older file, the upgrade must create it with both of
            // its foreign keys.
            OlderDatabase.Write(file, withMembership: false);
            Assert.Equal("Completed...", Upgrade(file));

            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (var db = dda.OpenDatabase(file, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null))
            using (var schema = db.TableSchema("aspnet_Membership"))
                Assert.Equal(new[] { "FK_aspnet_Membership_aspnet_Applications", "FK_aspnet_Membership_aspnet_Users" }, schema.ForeignKeys.Select(k => k.Name).OrderBy(n => n));
        }

        [Fact]
        public void UpgradeOnlyScansACurrentFile()
        {
            string file = WizardRun.TempFile();
            using (var run = new WizardRun())
            {
                run.Type(file);
                // Disposing the run waits for the wizard to end, so the bytes are read after it
                // has released the file.
                run.Run("createButton");
            }
            byte[] before = File.ReadAllBytes(file);

            Assert.Equal("Completed...", Upgrade(file));
            Assert.Equal(before, File.ReadAllBytes(file));
            Assert.False(File.Exists(file + ".bak"));
        }

        /// <summary>
        /// Unlike the FailureTests helper, this does not count message boxes.
        /// </summary>
        internal static string Upgrade(string file)
        {
            using (var run = new WizardRun())
            {
                run.Type(file);
                return run.Run("upgradeButton");
            }
        }

        /// <summary>
        /// Each row as its columns' values joined with "|".
        /// </summary>
        static string[] Read(IVistaDBDatabase db, string table, string columns)
        {
            var rows = new System.Collections.Generic.List<string>();
            using (var t = db.OpenTable(table, false, true))
            {
                // Reads from First until EndOfTable, so rows come back in the table's own order.
                for (t.First(); !t.EndOfTable; t.Next())
                {
                    var row = t.CurrentRow;
                    // Null prints as "null", a byte array as hex joined with dashes ({1, 2} gives
                    // "01-02"), and any other value through ToString, so a Bit prints as True or
                    // False.
                    rows.Add(string.Join("|", columns.Split(';').Select(c => row[c].IsNull ? "null" : row[c].Value is byte[] ? BitConverter.ToString((byte[])row[c].Value) : row[c].Value.ToString())));
                }
            }
            return rows.ToArray();
        }
    }
}
