using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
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
                Assert.True(run.Get(() => run.Find<ListView>("stepsListView").Groups.Cast<ListViewGroup>().SelectMany(g => g.Items.Cast<ListViewItem>()).All(i => i.Checked)));
                run.Click("finishedButton");
                Assert.True(run.Exited);
            }

            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (var db = dda.OpenDatabase(file, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null))
            {
                Assert.Equal(new[] { "aspnet_Applications", "aspnet_Membership", "aspnet_Profile", "aspnet_Roles", "aspnet_Users", "aspnet_UsersInRoles" }, db.GetTableNames().OrderBy(n => n));
                using (var schema = db.TableSchema("aspnet_Users"))
                {
                    Assert.Equal(VistaDBType.NVarChar, schema["UserName"].Type);
                    Assert.Equal(256, schema["UserName"].MaxLength);
                    Assert.False(schema["UserName"].AllowNull);
                    Assert.True(schema["MobileAlias"].AllowNull);
                    Assert.Equal("1", schema.Identities["UserRowId"].SeedExpression);
                    Assert.Equal("aspnet_Applications", schema.ForeignKeys["FK_aspnet_Users_aspnet_Applications"].PrimaryTable);
                }
                using (var table = db.OpenTable("aspnet_Users", false, true))
                {
                    Assert.True(table.RegularIndexes["PK_aspnet_Users"].Primary);
                    Assert.True(table.RegularIndexes["UQ_aspnet_Users_UserId"].Unique);
                    Assert.Equal("ApplicationRowId;LoweredUserName", table.RegularIndexes["IX_aspnet_Users_ApplicationRowId_LoweredUserName"].Expression);
                    Assert.True(table.RegularIndexes["FK_aspnet_Users_aspnet_Applications"].FKConstraint);
                }
            }
        }

        [Fact]
        public void ClickingAStepOpensAndClosesItsSubSteps()
        {
            using (var run = new WizardRun())
            {
                run.Type(WizardRun.TempFile());
                run.Run("createButton");
                var list = run.Find<ListView>("stepsListView");
                int shown = run.Get(() => list.Items.Count);

                ClickRow(run, list, "DBInit");
                Assert.Equal(shown + 6, run.Get(() => list.Items.Count));
                Assert.Equal("DBInit.aspnet_Applications", run.Get(() => list.Items[list.Items["DBInit"].Index + 1].Name));
                Assert.Equal(ProgressDisplayState.Open, run.Get(() => list.Items["DBInit"].Tag));

                ClickRow(run, list, "DBInit");
                Assert.Equal(shown, run.Get(() => list.Items.Count));
                Assert.Equal(ProgressDisplayState.Closed, run.Get(() => list.Items["DBInit"].Tag));
            }
        }

        /// <summary>
        /// Presses and releases the left button over the step's +/- box, through the window
        /// messages that a mouse sends to the control under it.
        /// </summary>
        static void ClickRow(WizardRun run, ListView list, string step)
        {
            run.Do(() =>
            {
                var bounds = list.Items[step].Bounds;
                var point = new Point(bounds.X + 8, bounds.Y + bounds.Height / 2);
                // Mono draws the rows, and takes their clicks, on a child that Controls leaves out,
                // and reads where the pointer is rather than where the message says.
                Control target = (Control)typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(list) ?? list;
                Cursor.Position = list.PointToScreen(point);
                point = target.PointToClient(Cursor.Position);
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (int message in new[] { 0x0201, 0x0202 })
                    wndProc.Invoke(target, new object[] { Message.Create(target.Handle, message, (IntPtr)(message == 0x0201 ? 1 : 0), (IntPtr)((point.Y << 16) | point.X)) });
            });
        }
    }
}
