/*
 * Checks the wizard's first page and how the file name drives it. At start the window shows its
 * title and icon, with the select panel in front of the run panel and Create disabled. A new file
 * name enables Create and brings it to the front; an existing file brings Upgrade forward with its
 * info text and status. An empty name disables both buttons and clears the status, and Cancel ends
 * the program.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace aspnet_genvistadb.Tests
{
    public class WizardTests
    {
        [Fact]
        public void StartOpensOnTheFirstPageWithCreateDisabled()
        {
            using (var run = new WizardRun())
            {
                Assert.Equal("Generate AspNet VistaDB Database", run.Get(() => run.Form.Text));
                Assert.NotNull(run.Get(() => run.Form.Icon));
                // A lower child index is nearer the front, so the select panel shows over the run
                // panel.
                Assert.True(run.Get(() => run.Form.Controls.GetChildIndex(run.Find<Panel>("selectPanel")) < run.Form.Controls.GetChildIndex(run.Find<Panel>("runPanel"))));
                Assert.Equal("Database Name", run.Get(() => run.Find<Label>("label1").Text));
                Assert.True(run.Get(() => run.Find<Button>("browseButton").Enabled));
                Assert.False(run.Get(() => run.Find<Button>("createButton").Enabled));
            }
        }

        [Fact]
        public void ChoosingAFileEnablesCreateOrUpgradeAndEmptyingItDisablesBoth()
        {
            // GetTempFileName creates an empty file, so this name exists and leads to the upgrade
            // path; it is deleted once the run has ended.
            string existing = Path.GetTempFileName();
            using (var run = new WizardRun())
            {
                run.Type(WizardRun.TempFile());
                Assert.True(run.Get(() => run.Find<Button>("createButton").Enabled));
                // Child index 0 is the front of the z-order, so Create is the button shown.
                Assert.Equal(0, run.Get(() => run.Form.Controls.GetChildIndex(run.Find<Button>("createButton"))));
                Assert.Equal("Database name selected, press continue to create...", run.Status);

                run.Type(existing);
                Assert.Equal(0, run.Get(() => run.Form.Controls.GetChildIndex(run.Find<Button>("upgradeButton"))));
                Assert.True(run.Get(() => run.Find<Button>("upgradeButton").Enabled));
                Assert.StartsWith("Selecing an existing database will upgrade", run.Get(() => run.Find<Label>("infoLabel").Text));
                Assert.Equal("Database selected, press continue to upgrade...", run.Status);

                run.Type("");
                Assert.False(run.Get(() => run.Find<Button>("createButton").Enabled));
                Assert.False(run.Get(() => run.Find<Button>("upgradeButton").Enabled));
                // Emptying the name clears the status text as well as disabling both buttons.
                Assert.Equal("", run.Status);
            }
            File.Delete(existing);
        }

        [Fact]
        public void CancelClosesTheProgram()
        {
            using (var run = new WizardRun())
            {
                run.Click("cancelButton");
                Assert.True(run.Exited);
            }
        }
    }
}
