namespace aspnet_genvistadb
{
    partial class GenWizard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("ListViewGroup", System.Windows.Forms.HorizontalAlignment.Left);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenWizard));
            this.wizardStatusStrip = new System.Windows.Forms.StatusStrip();
            this.currentStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.selectSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.filenameTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.createButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.infoLabel = new System.Windows.Forms.Label();
            this.selectPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.runPanel = new System.Windows.Forms.Panel();
            this.stepsListView = new System.Windows.Forms.ListView();
            this.stateColumn = new System.Windows.Forms.ColumnHeader();
            this.stepColumn = new System.Windows.Forms.ColumnHeader();
            this.progressColumn = new System.Windows.Forms.ColumnHeader();
            this.completeColumn = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.convertBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.upgradeButton = new System.Windows.Forms.Button();
            this.finishedButton = new System.Windows.Forms.Button();
            this.wizardStatusStrip.SuspendLayout();
            this.selectPanel.SuspendLayout();
            this.runPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardStatusStrip
            // 
            this.wizardStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentStatusLabel,
            this.statusProgressBar});
            this.wizardStatusStrip.Location = new System.Drawing.Point(0, 252);
            this.wizardStatusStrip.Name = "wizardStatusStrip";
            this.wizardStatusStrip.Size = new System.Drawing.Size(459, 22);
            this.wizardStatusStrip.SizingGrip = false;
            this.wizardStatusStrip.TabIndex = 0;
            this.wizardStatusStrip.Text = "statusStrip1";
            // 
            // currentStatusLabel
            // 
            this.currentStatusLabel.AutoSize = false;
            this.currentStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.currentStatusLabel.Name = "currentStatusLabel";
            this.currentStatusLabel.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.currentStatusLabel.Size = new System.Drawing.Size(342, 17);
            this.currentStatusLabel.Spring = true;
            this.currentStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusProgressBar
            // 
            this.statusProgressBar.MarqueeAnimationSpeed = 0;
            this.statusProgressBar.Maximum = 10;
            this.statusProgressBar.Name = "statusProgressBar";
            this.statusProgressBar.Size = new System.Drawing.Size(100, 16);
            this.statusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // selectSaveFileDialog
            // 
            this.selectSaveFileDialog.DefaultExt = "vdb6";
            this.selectSaveFileDialog.FileName = "aspnetdb";
            this.selectSaveFileDialog.Filter = "VistaDB 6 Databases|*.vdb6|All Files|*.*";
            this.selectSaveFileDialog.OverwritePrompt = false;
            // 
            // filenameTextBox
            // 
            this.filenameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.filenameTextBox.Location = new System.Drawing.Point(3, 29);
            this.filenameTextBox.Name = "filenameTextBox";
            this.filenameTextBox.Size = new System.Drawing.Size(370, 20);
            this.filenameTextBox.TabIndex = 1;
            this.filenameTextBox.TextChanged += new System.EventHandler(this.filenameTextBox_TextChanged);
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(379, 27);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(53, 23);
            this.browseButton.TabIndex = 2;
            this.browseButton.Text = "Browse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // createButton
            // 
            this.createButton.Enabled = false;
            this.createButton.Location = new System.Drawing.Point(291, 226);
            this.createButton.Name = "createButton";
            this.createButton.Size = new System.Drawing.Size(75, 23);
            this.createButton.TabIndex = 3;
            this.createButton.Text = "Create";
            this.createButton.UseVisualStyleBackColor = true;
            this.createButton.Click += new System.EventHandler(this.createButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(372, 226);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // infoLabel
            // 
            this.infoLabel.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoLabel.Location = new System.Drawing.Point(3, 52);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(370, 156);
            this.infoLabel.TabIndex = 5;
            // 
            // selectPanel
            // 
            this.selectPanel.Controls.Add(this.label1);
            this.selectPanel.Controls.Add(this.filenameTextBox);
            this.selectPanel.Controls.Add(this.infoLabel);
            this.selectPanel.Controls.Add(this.browseButton);
            this.selectPanel.Location = new System.Drawing.Point(12, 12);
            this.selectPanel.Name = "selectPanel";
            this.selectPanel.Size = new System.Drawing.Size(435, 208);
            this.selectPanel.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(4, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Database Name";
            // 
            // runPanel
            // 
            this.runPanel.Controls.Add(this.stepsListView);
            this.runPanel.Controls.Add(this.label2);
            this.runPanel.Location = new System.Drawing.Point(12, 12);
            this.runPanel.Name = "runPanel";
            this.runPanel.Size = new System.Drawing.Size(435, 208);
            this.runPanel.TabIndex = 7;
            // 
            // stepsListView
            // 
            this.stepsListView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stepsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.stateColumn,
            this.stepColumn,
            this.progressColumn,
            this.completeColumn});
            this.stepsListView.FullRowSelect = true;
            this.stepsListView.GridLines = true;
            listViewGroup1.Header = "ListViewGroup";
            listViewGroup1.Name = "stepsListViewGroup";
            this.stepsListView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup1});
            this.stepsListView.Location = new System.Drawing.Point(7, 26);
            this.stepsListView.MultiSelect = false;
            this.stepsListView.Name = "stepsListView";
            this.stepsListView.OwnerDraw = true;
            this.stepsListView.ShowGroups = false;
            this.stepsListView.Size = new System.Drawing.Size(425, 179);
            this.stepsListView.TabIndex = 1;
            this.stepsListView.UseCompatibleStateImageBehavior = false;
            this.stepsListView.View = System.Windows.Forms.View.Details;
            this.stepsListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.stepsListView_DrawColumnHeader);
            this.stepsListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.stepsListView_DrawSubItem);
            this.stepsListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.stepsListView_MouseClick);
            // 
            // stateColumn
            // 
            this.stateColumn.Text = "";
            this.stateColumn.Width = 16;
            // 
            // stepColumn
            // 
            this.stepColumn.Text = "Step";
            this.stepColumn.Width = 243;
            // 
            // progressColumn
            // 
            this.progressColumn.Text = "";
            this.progressColumn.Width = 97;
            // 
            // completeColumn
            // 
            this.completeColumn.Text = "Completed";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Progress";
            // 
            // convertBackgroundWorker
            // 
            this.convertBackgroundWorker.WorkerReportsProgress = true;
            this.convertBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.convertBackgroundWorker_DoWork);
            this.convertBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.convertBackgroundWorker_ProgressChanged);
            this.convertBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.convertBackgroundWorker_RunWorkerCompleted);
            // 
            // upgradeButton
            // 
            this.upgradeButton.Enabled = false;
            this.upgradeButton.Location = new System.Drawing.Point(291, 226);
            this.upgradeButton.Name = "upgradeButton";
            this.upgradeButton.Size = new System.Drawing.Size(75, 23);
            this.upgradeButton.TabIndex = 8;
            this.upgradeButton.Text = "Upgrade";
            this.upgradeButton.UseVisualStyleBackColor = true;
            this.upgradeButton.Click += new System.EventHandler(this.createButton_Click);
            // 
            // finishedButton
            // 
            this.finishedButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.finishedButton.Location = new System.Drawing.Point(372, 226);
            this.finishedButton.Name = "finishedButton";
            this.finishedButton.Size = new System.Drawing.Size(75, 23);
            this.finishedButton.TabIndex = 9;
            this.finishedButton.Text = "Finished";
            this.finishedButton.UseVisualStyleBackColor = true;
            this.finishedButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // GenWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(459, 274);
            this.Controls.Add(this.runPanel);
            this.Controls.Add(this.selectPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.createButton);
            this.Controls.Add(this.wizardStatusStrip);
            this.Controls.Add(this.upgradeButton);
            this.Controls.Add(this.finishedButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "GenWizard";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Generate AspNet VistaDB Database";
            this.wizardStatusStrip.ResumeLayout(false);
            this.wizardStatusStrip.PerformLayout();
            this.selectPanel.ResumeLayout(false);
            this.selectPanel.PerformLayout();
            this.runPanel.ResumeLayout(false);
            this.runPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip wizardStatusStrip;
        private System.Windows.Forms.SaveFileDialog selectSaveFileDialog;
        private System.Windows.Forms.TextBox filenameTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button createButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.Panel selectPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel runPanel;
        private System.Windows.Forms.ToolStripProgressBar statusProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel currentStatusLabel;
        private System.Windows.Forms.Label label2;
        private System.ComponentModel.BackgroundWorker convertBackgroundWorker;
        private System.Windows.Forms.ListView stepsListView;
        private System.Windows.Forms.ColumnHeader stepColumn;
        private System.Windows.Forms.ColumnHeader progressColumn;
        private System.Windows.Forms.ColumnHeader completeColumn;
        private System.Windows.Forms.Button upgradeButton;
        private System.Windows.Forms.Button finishedButton;
        private System.Windows.Forms.ColumnHeader stateColumn;
    }
}
