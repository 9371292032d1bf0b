/*
 * Runs Create on a new temp file through the wizard, then checks the result in two stages. First
 * it checks that every step in the steps list ended checked and that Finished ends the program.
 * Then it reopens the file through the engine and checks the schema that was built: the six table
 * names, and, for aspnet_Users, column types and nullability, the identity seed, a foreign key and
 * its indexes.
 */
using System.Linq;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;
using Xunit;

namespace aspnet_genvistadb.Tests
{
    public class CreateDatabaseTests
    {
        [Fact]
        public void CreateBuildsEveryTableOfTheSchemaAndFinishedCloses()
        {
            string file = WizardRun.TempFile();
            using (var run = new WizardRun())
            {
                run.Type(file);
                Assert.Equal("Completed...", run.Run("createButton"));
                // Flattens the items of every group in the steps list; all must be checked. The
                // read goes through Get so it runs on the window's thread.
                Assert.True(run.Get(() => run.Find<ListView>("stepsListView").Groups.Cast<ListViewGroup>().SelectMany(g => g.Items.Cast<ListViewItem>()).All(i => i.Checked)));
                run.Click("finishedButton");
                Assert.True(run.Exited);
            }

            // By here the wizard's Main has returned, because Dispose waits for it, so the
            // exclusive open is not competing with the wizard for the file.
            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (var db = dda.OpenDatabase(file, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null))
            {
                // Sorting first means the check does not depend on the order in which the engine
                // lists its tables.
                Assert.Equal(new[] { "aspnet_Applications", "aspnet_Membership", "aspnet_Profile", "aspnet_Roles", "aspnet_Users", "aspnet_UsersInRoles" }, db.GetTableNames().OrderBy(n => n));
                using (var schema = db.TableSchema("aspnet_Users"))
                {
                    Assert.Equal(VistaDBType.NVarChar, schema["UserName"].Type);
                    Assert.Equal(256, schema["UserName"].MaxLength);
                    Assert.False(schema["UserName"].AllowNull);
                    Assert.True(schema["MobileAlias"].AllowNull);
                    // A new file starts the user identity at 1; after an upgrade of three users,
                    // UpgradeTests expects 4 instead.
                    Assert.Equal("1", schema.Identities["UserRowId"].SeedExpression);
                    Assert.Equal("aspnet_Applications", schema.ForeignKeys["FK_aspnet_Users_aspnet_Applications"].PrimaryTable);
                }
                using (var table = db.OpenTable("aspnet_Users", false, true))
                {
                    Assert.True(table.RegularIndexes["PK_aspnet_Users"].Primary);
                    Assert.True(table.RegularIndexes["UQ_aspnet_Users_UserId"].Unique);
                    // A multi-column index expression names its columns joined by ';', lookup
                    // columns first.
                    Assert.Equal("ApplicationRowId;LoweredUserName", table.RegularIndexes["IX_aspnet_Users_ApplicationRowId_LoweredUserName"].Expression);
                    Assert.True(table.RegularIndexes["FK_aspnet_Users_aspnet_Applications"].FKConstraint);
                }
            }
        }
    }
}
