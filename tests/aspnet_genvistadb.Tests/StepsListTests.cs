/*
 * Checks the expandable steps list after a Create run. Clicking a step's +/- box inserts its six
 * sub-step rows below it or removes them again, and switches the step's Tag between Open and
 * Closed. A sub-step reported while its step is open goes after its siblings, and the step's
 * percentage becomes the integer average of its sub-steps. ClickRow fakes the click by feeding
 * mouse-button messages to the control's own WndProc.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace aspnet_genvistadb.Tests
{
    public class StepsListTests
    {
        [Fact]
        public void ClickingAStepOpensAndClosesItsSubSteps()
        {
            using (var run = new WizardRun())
            {
                run.Type(WizardRun.TempFile());
                run.Run("createButton");
                var list = run.Find<ListView>("stepsListView");
                // This is the row count with every step closed, before any sub-step rows are
                // shown.
                int shown = run.Get(() => list.Items.Count);

                ClickRow(run, list, "DBInit");
                // Opening DBInit adds six rows, one per table. Each is named "DBInit." plus the
                // table name and comes directly after DBInit.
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
                // Aims 8 pixels in from the row's left edge and halfway down it, where the +/- box
                // sits.
                var point = new Point(bounds.X + 8, bounds.Y + bounds.Height / 2);
                // Mono draws the rows, and takes their clicks, on a child that Controls leaves out,
                // and reads where the pointer is rather than where the message says.
                Control target = (Control)typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(list) ?? list;
                // Moving the real pointer and converting back gives one point that fits both the
                // pointer position and the message.
                Cursor.Position = list.PointToScreen(point);
                point = target.PointToClient(Cursor.Position);
                // WndProc is protected, so reflection calls it, and the message passes through the
                // control's own click handling.
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (int message in new[] { 0x0201, 0x0202 })
                    wndProc.Invoke(target, new object[] { Message.Create(target.Handle, message, (IntPtr)(message == 0x0201 ? 1 : 0), (IntPtr)((point.Y << 16) | point.X)) });
            });
        }

        [Fact]
        public void ASubStepReportedWhileItsStepIsOpenShowsBelowItsSiblingsAndAveragesIntoTheStep()
        {
            using (var run = new WizardRun())
            {
                run.Type(WizardRun.TempFile());
                run.Run("createButton");
                var list = run.Find<ListView>("stepsListView");
                ClickRow(run, list, "DBInit");

                // These event arguments are applied directly on the window's thread, as the
                // worker's report would be, to add a seventh sub-step.
                run.Do(() => new VistaDBWizard.NewSubStepEventArgs("DBInit", "Extra", "Extra").UpdateListView(list));
                run.Do(() => new VistaDBWizard.SubStepChangedEventArgs("DBInit", "Extra", 50).UpdateListView(list));
                // Seven rows down means after the six table sub-steps, so the new one follows its
                // siblings.
                Assert.Equal(run.Get(() => list.Items["DBInit"].Index + 7), run.Get(() => list.Items["DBInit.Extra"].Index));
                // The six table sub-steps are at 100 and Extra is at 50, so (600 + 50) / 7 = 92 in
                // integer division. Below 100, DBInit stays unchecked.
                Assert.Equal((6 * 100 + 50) / 7, run.Get(() => list.Items["DBInit"].SubItems["P"].Tag));
                Assert.False(run.Get(() => list.Items["DBInit"].Checked));
            }
        }
    }
}
