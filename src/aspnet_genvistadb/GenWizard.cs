/*
 * A two-page wizard that creates or upgrades a database file. Entering or browsing to a file name
 * enables a start button, and whether the file exists decides which of the two stacked buttons
 * shows. Clicking it switches to the run page and hands the file name to a background worker. The
 * worker loads an embedded XML resource and calls VistaDBWizard.DoWizard with ReportProgress as
 * its callback, so step updates reach the owner-drawn list view on the UI thread. Errors come back
 * through the worker's result rather than being thrown. Clicking a row collapses or expands its
 * group of rows, tracked by a ProgressDisplayState in the item's Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using VistaDB.Diagnostic;

namespace aspnet_genvistadb
{
    public partial class GenWizard : Form
    {
        public GenWizard()
        {
            this.InitializeComponent();

            // selectPanel and runPanel share the same location and size, so the one in front is
            // the visible page; this shows the file selection page first.
            this.selectPanel.BringToFront();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Both the Cancel and Finished buttons are wired to this handler, so either one ends
            // the whole application.
            Application.Exit();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            if (this.selectSaveFileDialog.ShowDialog(this) == DialogResult.OK)
                this.filenameTextBox.Text = this.selectSaveFileDialog.FileName;
        }

        private void filenameTextBox_TextChanged(object sender, EventArgs e)
        {
            TextBox thisBox = (TextBox) sender;

            // Both buttons are enabled, but they sit at the same position, so only the one brought
            // to the front can be clicked.
            if (thisBox.Text.Length > 0)
            {
                this.createButton.Enabled = true;
                this.upgradeButton.Enabled = true;
                // An existing path brings the Upgrade button forward and explains the upgrade; a
                // new path brings Create forward instead.
                if (File.Exists(this.filenameTextBox.Text) == true)
                {
                    this.infoLabel.Text = "Selecing an existing database will upgrade/convert any existing AspNet tables, and create only missing ones.";
                    this.currentStatusLabel.Text = "Database selected, press continue to upgrade...";
                    this.upgradeButton.BringToFront();
                }
                else
                {
                    this.infoLabel.Text = string.Empty;
                    this.createButton.BringToFront();
                    this.currentStatusLabel.Text = "Database name selected, press continue to create...";
                }
            }
            else
            {
                this.createButton.Enabled = false;
                this.upgradeButton.Enabled = false;
                this.infoLabel.Text = "";
                this.currentStatusLabel.Text = "";
            }
        }

        /// <summary>
        /// Handles clicks on both Create and Upgrade. Disabling the sender stops a second click
        /// from calling RunWorkerAsync while the worker is busy, which BackgroundWorker rejects
        /// with an exception.
        /// </summary>
        private void createButton_Click(object sender, EventArgs e)
        {
            ((Button) sender).Enabled = false;

            this.runPanel.BringToFront();
            this.currentStatusLabel.Text = "Processing database...";

            // The bar uses Marquee style, which animates only while the speed is non-zero;
            // completion sets it back to 0.
            this.statusProgressBar.MarqueeAnimationSpeed = 100;
            this.convertBackgroundWorker.RunWorkerAsync(this.filenameTextBox.Text);
        }

        private void ClearStepsTable()
        {
            this.stepsListView.Groups.Clear();
            this.stepsListView.Items.Clear();
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no controls. It speaks only through
        /// ReportProgress and e.Result, and every exception is stored in e.Result rather than
        /// escaping.
        /// </summary>
        private void convertBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var fileName = (string)e.Argument;

            // A report of 0 with no user state tells the ProgressChanged handler to clear rows
            // left from an earlier run.
            worker.ReportProgress(0);

            try
            {
                var resource = new XmlDocument();
                using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("aspnet_genvistadb.Resources.aspnetdb.xml"))
                {
                    resource.Load(s);
                }

                // DoWizard receives ReportProgress as a delegate and sends each step change
                // through it to the UI thread.
                VistaDBWizard.DoWizard(fileName, resource, worker.ReportProgress);
            }
            catch (VistaDBException vEx)
            {
                // An inner VistaDB error 455 is checked before the outer error and is replaced
                // with the corrupt-database message.
                if (vEx.InnerException is VistaDBException && ((VistaDBException)vEx.InnerException).ErrorId == 455)
                {
                    e.Result = new Exception("Database is corrupt and needs to be packed before an upgrade can occur.", vEx);
                }
                else
                {
                    if (e.Result == null)
                    {
                        // Outer error 117 gets the exclusive-lock message and 116 the password
                        // message. Any other VistaDB error is passed through unchanged.
                        if (vEx.ErrorId == 117)
                            e.Result = new Exception("Database is open in another process and cannot be upgraded. An exclusive lock must be obtained to upgrade a database.", vEx);
                        else if (vEx.ErrorId == 116)
                            e.Result = new Exception("We currently do not support password protected databases in this wizard. Please remove the password and try again.", vEx);
                        else
                            e.Result = vEx;
                    }
                }
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void convertBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Step state objects update the list view themselves.
            if (e.UserState is VistaDBWizard.StepChangedEventArgs)
            {
                ((VistaDBWizard.StepChangedEventArgs)e.UserState).UpdateListView(this.stepsListView);
            }
            else
            {
                // Plain reports with any other percentage are ignored.
                if (e.ProgressPercentage == 0)
                    this.ClearStepsTable();
            }
        }

        private void convertBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // finishedButton sits where cancelButton is, so bringing it forward replaces Cancel on
            // the finished page.
            this.finishedButton.BringToFront();

            this.createButton.Enabled = false;
            this.upgradeButton.Enabled = false;
            this.statusProgressBar.MarqueeAnimationSpeed = 0;
            this.statusProgressBar.Value = 0;
            // If an exception was returned
            if (e.Result is Exception)
            {
                Exception ex = (Exception)e.Result;

                MessageBox.Show(ex.Message);
                this.currentStatusLabel.Text = "Failed... " + ex.Message;
            }
            else
                this.currentStatusLabel.Text = "Completed...";
        }

        private void stepsListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void stepsListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Cells are chosen by sub-item Name: "P" draws a progress bar, "C" a checkbox and "T"
            // default text. Any other name draws the expand/collapse glyph.
            switch (e.SubItem.Name)
            {
                case "P":
                    {
                        var rect = e.Bounds;
                        rect.Inflate(-1, -1);
                        ProgressBarRenderer.DrawHorizontalBar(e.Graphics, rect);
                        // Tag holds a percentage. Above 99 fills the bar, 1 to 99 fills part of
                        // it, and 0 or less leaves an empty track. For example, a 97-pixel column
                        // shrinks to 95 after Inflate, and p=40 gives floor(95*0.4)=38 filled
                        // pixels.
                        var p = (int)e.SubItem.Tag;
                        if (p > 99)
                        {
                            ProgressBarRenderer.DrawHorizontalChunks(e.Graphics, rect);
                        }
                        else if (p > 0)
                        {
                            rect.Width = (int)Math.Floor(rect.Width * (p / 100.0));
                            ProgressBarRenderer.DrawHorizontalChunks(e.Graphics, rect);
                        }
                    }
                    break;
                case "C":
                    {
                        // The checkbox mirrors the row's Checked flag and is centred by offsetting
                        // half the cell size minus half the glyph size.
                        var state = e.Item.Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
                        var gs = CheckBoxRenderer.GetGlyphSize(e.Graphics, state);
                        var pt = e.Bounds.Location;
                        pt.Offset(e.Bounds.Width / 2 - (gs.Width / 2), e.Bounds.Height / 2 - (gs.Height / 2));
                        CheckBoxRenderer.DrawCheckBox(e.Graphics, pt, state);
                    }
                    break;
                case "T":
                    e.DrawDefault = true;
                    break;
                default:
                    {
                        // Open draws a 10x10 box centred in the cell with a horizontal stroke from
                        // x+2 to x+8 at y+5, giving a minus. Closed adds a vertical stroke, giving
                        // a plus. Rows in any other state draw nothing here.
                        var pds = (ProgressDisplayState)e.Item.Tag;
                        if (pds == ProgressDisplayState.Open || pds == ProgressDisplayState.Closed)
                        {
                            var cb = e.Bounds;
                            cb.Offset(e.Bounds.Width / 2 - 5, e.Bounds.Height / 2 - 5);
                            cb.Width = 10;
                            cb.Height = 10;
                            e.Graphics.DrawRectangle(Pens.DarkGray, cb);
                            var p1 = new System.Drawing.Point(cb.X + 2, cb.Y + 5);
                            var p2 = new System.Drawing.Point(cb.X + cb.Width - 2, cb.Y + 5);
                            e.Graphics.DrawLine(Pens.Black, p1, p2);
                            if (pds == ProgressDisplayState.Closed)
                            {
                                p1 = new System.Drawing.Point(cb.X + 5, cb.Y + 2);
                                p2 = new System.Drawing.Point(cb.X + 5, cb.Y + cb.Height - 2);
                                e.Graphics.DrawLine(Pens.Black, p1, p2);
                            }
                        }
                    }
                    break;
            }
        }

        private void stepsListView_MouseClick(object sender, MouseEventArgs e)
        {
            ListView lv = (ListView)sender;
            // GetItemAt returns null for clicks on empty space below the rows, which are ignored.
            var item = lv.GetItemAt(e.X, e.Y);
            if (item == null)
                return;
            var subItem = item.GetSubItemAt(e.X, e.Y);
            if (subItem != null)
            {
                // A click on any cell of the row toggles its group, not only a click on the glyph.
                var pds = (ProgressDisplayState)item.Tag;
                if (pds == ProgressDisplayState.Open)
                {
                    // Closing hides every row of the group after the first, which stays visible as
                    // the group's header.
                    item.Tag = ProgressDisplayState.Closed;
                    // Index 0 of the group is the row that stays visible. Expanding reinserts the
                    // later rows from item.Group.Items, but removing a row from the list also takes
                    // it out of its group, so each is put back at its place.
                    for (int i = 1; i < item.Group.Items.Count; i++)
                    {
                        var hidden = item.Group.Items[i];
                        lv.Items.Remove(hidden);
                        item.Group.Items.Insert(i, hidden);
                    }

                    // Refresh repaints the row so the glyph changes from minus to plus.
                    lv.Refresh();
                }
                else if (pds == ProgressDisplayState.Closed)
                {
                    item.Tag = ProgressDisplayState.Open;
                    // Hidden rows are reinserted right after the header in group order. For
                    // example, with the header at index 3 and four rows in the group, the other
                    // three return to indexes 4, 5 and 6.
                    int j = item.Index + 1;
                    for (int i = 1; i < item.Group.Items.Count; i++)
                        lv.Items.Insert(j++, item.Group.Items[i]);

                    lv.Refresh();
                }
            }
        }
    }
}
