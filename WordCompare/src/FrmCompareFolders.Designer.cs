namespace WordCompare
{
    partial class FrmCompareFolders
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtInFolder1 = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnspecFolder1 = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.txtInFolder2 = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnspecFolder2 = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.dgvFiles1 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.ColFilename1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvFiles2 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.ColFilenames2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnRemoveFiles = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtOutFolder = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnspecOutFolder = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.chkFewPages = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.nudUpperPage = new System.Windows.Forms.NumericUpDown();
            this.chkExcludeLargeFiles = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chkExcelReport = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chkIgnoreProgramLines = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnHelp = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUpperPage)).BeginInit();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel1.Controls.Add(this.label1);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel2);
            this.kryptonPanel1.Controls.Add(this.txtInFolder1);
            this.kryptonPanel1.Controls.Add(this.txtInFolder2);
            this.kryptonPanel1.Controls.Add(this.dgvFiles1);
            this.kryptonPanel1.Controls.Add(this.dgvFiles2);
            this.kryptonPanel1.Controls.Add(this.btnRemoveFiles);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel3);
            this.kryptonPanel1.Controls.Add(this.txtOutFolder);
            this.kryptonPanel1.Controls.Add(this.chkFewPages);
            this.kryptonPanel1.Controls.Add(this.nudUpperPage);
            this.kryptonPanel1.Controls.Add(this.chkExcludeLargeFiles);
            this.kryptonPanel1.Controls.Add(this.chkExcelReport);
            this.kryptonPanel1.Controls.Add(this.chkIgnoreProgramLines);
            this.kryptonPanel1.Controls.Add(this.btnHelp);
            this.kryptonPanel1.Controls.Add(this.btnOk);
            this.kryptonPanel1.Controls.Add(this.btnCancel);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(603, 617);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.TitleControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(178, 23);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(217, 29);
            this.kryptonLabel1.TabIndex = 1;
            this.kryptonLabel1.Values.Text = "Document Compare Tool";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Location = new System.Drawing.Point(13, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(578, 41);
            this.label1.TabIndex = 2;
            this.label1.Text = "Files with the same name in both folders are compared pair by pair. A diff document with tracked changes per pair, and an Excel summary, are written to the output folder.";
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(34, 122);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(236, 20);
            this.kryptonLabel2.TabIndex = 3;
            this.kryptonLabel2.Values.Text = "Select the two folders to compare files in:";
            // 
            // txtInFolder1
            // 
            this.txtInFolder1.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnspecFolder1});
            this.txtInFolder1.Location = new System.Drawing.Point(34, 148);
            this.txtInFolder1.Name = "txtInFolder1";
            this.txtInFolder1.ReadOnly = true;
            this.txtInFolder1.Size = new System.Drawing.Size(254, 28);
            this.txtInFolder1.TabIndex = 4;
            // 
            // btnspecFolder1
            // 
            this.btnspecFolder1.Style = ComponentFactory.Krypton.Toolkit.PaletteButtonStyle.Standalone;
            this.btnspecFolder1.Text = ". . .";
            this.btnspecFolder1.UniqueName = "btnspecFolder1";
            this.btnspecFolder1.Click += new System.EventHandler(this.btnspecFolder1_Click);
            // 
            // txtInFolder2
            // 
            this.txtInFolder2.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnspecFolder2});
            this.txtInFolder2.Location = new System.Drawing.Point(325, 148);
            this.txtInFolder2.Name = "txtInFolder2";
            this.txtInFolder2.ReadOnly = true;
            this.txtInFolder2.Size = new System.Drawing.Size(254, 28);
            this.txtInFolder2.TabIndex = 5;
            // 
            // btnspecFolder2
            // 
            this.btnspecFolder2.Style = ComponentFactory.Krypton.Toolkit.PaletteButtonStyle.Standalone;
            this.btnspecFolder2.Text = ". . .";
            this.btnspecFolder2.UniqueName = "btnspecFolder2";
            this.btnspecFolder2.Click += new System.EventHandler(this.btnspecFolder2_Click);
            // 
            // dgvFiles1
            // 
            this.dgvFiles1.AllowUserToAddRows = false;
            this.dgvFiles1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvFiles1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColFilename1});
            this.dgvFiles1.Location = new System.Drawing.Point(32, 180);
            this.dgvFiles1.Name = "dgvFiles1";
            this.dgvFiles1.ReadOnly = true;
            this.dgvFiles1.RowHeadersVisible = false;
            this.dgvFiles1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFiles1.Size = new System.Drawing.Size(256, 220);
            this.dgvFiles1.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this.dgvFiles1.StateCommon.BackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)40;
            this.dgvFiles1.TabIndex = 6;
            this.dgvFiles1.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvFiles_RowsRemoved);
            // 
            // ColFilename1
            // 
            this.ColFilename1.HeaderText = "File names (folder 1)";
            this.ColFilename1.Name = "ColFilename1";
            this.ColFilename1.ReadOnly = true;
            // 
            // dgvFiles2
            // 
            this.dgvFiles2.AllowUserToAddRows = false;
            this.dgvFiles2.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvFiles2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColFilenames2});
            this.dgvFiles2.Location = new System.Drawing.Point(323, 180);
            this.dgvFiles2.Name = "dgvFiles2";
            this.dgvFiles2.ReadOnly = true;
            this.dgvFiles2.RowHeadersVisible = false;
            this.dgvFiles2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFiles2.Size = new System.Drawing.Size(256, 220);
            this.dgvFiles2.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this.dgvFiles2.StateCommon.BackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)40;
            this.dgvFiles2.TabIndex = 7;
            this.dgvFiles2.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvFiles_RowsRemoved);
            // 
            // ColFilenames2
            // 
            this.ColFilenames2.HeaderText = "File names (folder 2)";
            this.ColFilenames2.Name = "ColFilenames2";
            this.ColFilenames2.ReadOnly = true;
            // 
            // btnRemoveFiles
            // 
            this.btnRemoveFiles.Location = new System.Drawing.Point(32, 406);
            this.btnRemoveFiles.Name = "btnRemoveFiles";
            this.btnRemoveFiles.Size = new System.Drawing.Size(171, 25);
            this.btnRemoveFiles.TabIndex = 8;
            this.btnRemoveFiles.Values.Text = "Remove files not in both lists";
            this.btnRemoveFiles.Click += new System.EventHandler(this.btnRemoveFiles_Click);
            this.toolTip1.SetToolTip(this.btnRemoveFiles, "Will remove the highlighted missing files from each list.");
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(34, 440);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(290, 20);
            this.kryptonLabel3.TabIndex = 9;
            this.kryptonLabel3.Values.Text = "Output folder (diff documents and Excel report):";
            // 
            // txtOutFolder
            // 
            this.txtOutFolder.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnspecOutFolder});
            this.txtOutFolder.Location = new System.Drawing.Point(34, 466);
            this.txtOutFolder.Name = "txtOutFolder";
            this.txtOutFolder.ReadOnly = true;
            this.txtOutFolder.Size = new System.Drawing.Size(545, 28);
            this.txtOutFolder.TabIndex = 10;
            // 
            // btnspecOutFolder
            // 
            this.btnspecOutFolder.Style = ComponentFactory.Krypton.Toolkit.PaletteButtonStyle.Standalone;
            this.btnspecOutFolder.Text = ". . .";
            this.btnspecOutFolder.UniqueName = "btnspecOutFolder";
            this.btnspecOutFolder.Click += new System.EventHandler(this.btnspecOutFolder_Click);
            // 
            // chkFewPages
            // 
            this.chkFewPages.Checked = true;
            this.chkFewPages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkFewPages.Location = new System.Drawing.Point(34, 506);
            this.chkFewPages.Name = "chkFewPages";
            this.chkFewPages.Size = new System.Drawing.Size(190, 20);
            this.chkFewPages.TabIndex = 11;
            this.toolTip1.SetToolTip(this.chkFewPages, "If selected, only pages 1 to the number given are compared.");
            this.chkFewPages.Values.Text = "Compare only the first pages:";
            this.chkFewPages.CheckedChanged += new System.EventHandler(this.chkFewPages_CheckedChanged);
            // 
            // nudUpperPage
            // 
            this.nudUpperPage.Location = new System.Drawing.Point(230, 505);
            this.nudUpperPage.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudUpperPage.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudUpperPage.Name = "nudUpperPage";
            this.nudUpperPage.Size = new System.Drawing.Size(60, 20);
            this.nudUpperPage.TabIndex = 12;
            this.nudUpperPage.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // chkExcludeLargeFiles
            // 
            this.chkExcludeLargeFiles.Checked = true;
            this.chkExcludeLargeFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExcludeLargeFiles.Location = new System.Drawing.Point(34, 532);
            this.chkExcludeLargeFiles.Name = "chkExcludeLargeFiles";
            this.chkExcludeLargeFiles.Size = new System.Drawing.Size(200, 20);
            this.chkExcludeLargeFiles.TabIndex = 13;
            this.toolTip1.SetToolTip(this.chkExcludeLargeFiles, "If selected, pairs with a file larger than 15 MB are not compared.");
            this.chkExcludeLargeFiles.Values.Text = "Exclude files larger than 15 MB";
            // 
            // chkExcelReport
            // 
            this.chkExcelReport.Checked = true;
            this.chkExcelReport.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExcelReport.Location = new System.Drawing.Point(325, 506);
            this.chkExcelReport.Name = "chkExcelReport";
            this.chkExcelReport.Size = new System.Drawing.Size(170, 20);
            this.chkExcelReport.TabIndex = 14;
            this.toolTip1.SetToolTip(this.chkExcelReport, "If selected, the numbers of differences are summed up in _DiffReport.xlsx in the output folder.");
            this.chkExcelReport.Values.Text = "Create Excel diff report";
            // 
            // chkIgnoreProgramLines
            // 
            this.chkIgnoreProgramLines.Checked = true;
            this.chkIgnoreProgramLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIgnoreProgramLines.Location = new System.Drawing.Point(325, 532);
            this.chkIgnoreProgramLines.Name = "chkIgnoreProgramLines";
            this.chkIgnoreProgramLines.Size = new System.Drawing.Size(270, 20);
            this.chkIgnoreProgramLines.TabIndex = 15;
            this.toolTip1.SetToolTip(this.chkIgnoreProgramLines, "If selected, changed lines of RTF files that name a .sas program with a date stamp are not counted.");
            this.chkIgnoreProgramLines.Values.Text = "Ignore dated program lines (.sas) in RTF files";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnHelp.Location = new System.Drawing.Point(34, 570);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(30, 25);
            this.btnHelp.TabIndex = 16;
            this.btnHelp.Values.Text = "";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            this.btnHelp.Values.Image = global::WordCompare.Properties.Resources.help;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOk.Location = new System.Drawing.Point(198, 570);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 25);
            this.btnOk.TabIndex = 17;
            this.btnOk.Values.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(310, 570);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Values.Text = "Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmCompareFolders
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 617);
            this.Controls.Add(this.kryptonPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmCompareFolders";
            this.Text = "Compare Documents";
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUpperPage)).EndInit();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private System.Windows.Forms.Label label1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtInFolder1;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnspecFolder1;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtInFolder2;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnspecFolder2;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgvFiles1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColFilename1;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgvFiles2;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColFilenames2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnRemoveFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtOutFolder;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnspecOutFolder;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkFewPages;
        private System.Windows.Forms.NumericUpDown nudUpperPage;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkExcludeLargeFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkExcelReport;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkIgnoreProgramLines;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnHelp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOk;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
