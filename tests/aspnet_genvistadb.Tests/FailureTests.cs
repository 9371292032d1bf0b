/*
 * Each test makes a file that the upgrade must refuse, runs Upgrade through the wizard, and
 * compares the status it ends with. The shared Upgrade helper also requires exactly one message
 * box per failure, which WizardRun.Run counts and closes. The files are held open by the engine,
 * protected with a password, not a database at all, or an older file whose failed conversion must
 * leave the bytes unchanged.
 */
using System;
using System.IO;
using VistaDB.DDA;
using Xunit;

namespace aspnet_genvistadb.Tests
{
    public class FailureTests
    {
        [Fact]
        public void AFileThatIsHeldOpenElsewhereIsRefused()
        {
            string file = WizardRun.TempFile();
            // The using statement's body is the assert, so the database stays open for the whole
            // upgrade run.
            using (var dda = VistaDBEngine.Connections.OpenDDA())
            using (dda.CreateDatabase(file, true, null, 4, 0, false))
                Assert.Equal("Failed... Database is open in another process and cannot be upgraded. An exclusive lock must be obtained to upgrade a database.", Upgrade(file));
        }

        [Fact]
        public void AFileWithAPasswordIsRefused()
        {
            string file = WizardRun.TempFile();
            // The database is closed at once, so the password, not a lock, is what makes the
            // upgrade fail.
            using (var dda = VistaDBEngine.Connections.OpenDDA())
                dda.CreateDatabase(file, false, "secret", 4, 0, false).Dispose();
            Assert.Equal("Failed... We currently do not support password protected databases in this wizard. Please remove the password and try again.", Upgrade(file));
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsCalledCorrupt()
        {
            string file = WizardRun.TempFile();
            // A plain text file given a database file name is reported as corrupt.
            File.WriteAllText(file, "This is a text file chosen by mistake.");
            Assert.Equal("Failed... Database is corrupt and needs to be packed before an upgrade can occur.", Upgrade(file));
        }

        [Fact]
        public void AnyOtherFailureShowsItsMessageAndLeavesTheFileAsItWas()
        {
            string file = WizardRun.TempFile();
            // A random GUID that no application has leaves user 3 orphaned, and OlderDatabase then
            // skips the aspnet_Users foreign key so the row can be written.
            OlderDatabase.Write(file, user3Application: Guid.NewGuid());
            // These bytes are compared after the run; if they are equal, the failed upgrade left
            // the file on disk unchanged.
            byte[] before = File.ReadAllBytes(file);

            string status = Upgrade(file);
            Assert.StartsWith("Failed... ", status);
            Assert.Contains("ApplicationRowId", status);
            Assert.Equal(before, File.ReadAllBytes(file));
        }

        /// <summary>
        /// Unlike UpgradeTests.Upgrade, this also asserts that the failure showed exactly one
        /// message box.
        /// </summary>
        static string Upgrade(string file)
        {
            using (var run = new WizardRun())
            {
                run.Type(file);
                string status = run.Run("upgradeButton");
                Assert.Equal(1, run.MessageBoxes);
                return status;
            }
        }
    }
}
