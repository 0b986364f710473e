namespace WordCompare
{
    partial class FrmCompareDatasets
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCompareDatasets));
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.sortObsChkBox = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.sortVarChkBox = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnRemoveFiles = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtInFolder2 = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnspecFolder2 = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.dgvFiles2 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.ColFilenames2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtInFolder1 = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnspecFolder1 = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.dgvFiles1 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.ColFilename1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles1)).BeginInit();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.sortObsChkBox);
            this.kryptonPanel1.Controls.Add(this.sortVarChkBox);
            this.kryptonPanel1.Controls.Add(this.btnRemoveFiles);
            this.kryptonPanel1.Controls.Add(this.txtInFolder2);
            this.kryptonPanel1.Controls.Add(this.dgvFiles2);
            this.kryptonPanel1.Controls.Add(this.txtInFolder1);
            this.kryptonPanel1.Controls.Add(this.dgvFiles1);
            this.kryptonPanel1.Controls.Add(this.label1);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel2);
            this.kryptonPanel1.Controls.Add(this.btnCancel);
            this.kryptonPanel1.Controls.Add(this.btnOk);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(603, 555);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // sortObsChkBox
            // 
            this.sortObsChkBox.Checked = true;
            this.sortObsChkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortObsChkBox.Location = new System.Drawing.Point(480, 484);
            this.sortObsChkBox.Name = "sortObsChkBox";
            this.sortObsChkBox.Size = new System.Drawing.Size(121, 20);
            this.sortObsChkBox.TabIndex = 82;
            this.toolTip1.SetToolTip(this.sortObsChkBox, "If selected, will sort all variables in alphabetical order.");
            this.sortObsChkBox.Values.Text = "Sort Observations";
            // 
            // sortVarChkBox
            // 
            this.sortVarChkBox.Checked = true;
            this.sortVarChkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortVarChkBox.Location = new System.Drawing.Point(480, 458);
            this.sortVarChkBox.Name = "sortVarChkBox";
            this.sortVarChkBox.Size = new System.Drawing.Size(99, 20);
            this.sortVarChkBox.TabIndex = 82;
            this.toolTip1.SetToolTip(this.sortVarChkBox, "If selected, compared datasets will have their variables sorted to match. If either dataset is missing a variable(s), common variables will be sorted first and noncommon ones appended to the end.");
            this.sortVarChkBox.Values.Text = "Sort Variables";
            // 
            // btnRemoveFiles
            // 
            this.btnRemoveFiles.Location = new System.Drawing.Point(32, 453);
            this.btnRemoveFiles.Name = "btnRemoveFiles";
            this.btnRemoveFiles.Size = new System.Drawing.Size(171, 25);
            this.btnRemoveFiles.TabIndex = 83;
            this.toolTip1.SetToolTip(this.btnRemoveFiles, "Will remove the highlighted missing files from each list.");
            this.btnRemoveFiles.Values.Text = "Remove files not in both lists";
            this.btnRemoveFiles.Click += new System.EventHandler(this.btnRemoveFiles_Click);
            // 
            // txtInFolder2
            // 
            this.txtInFolder2.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnspecFolder2});
            this.txtInFolder2.Location = new System.Drawing.Point(325, 148);
            this.txtInFolder2.Name = "txtInFolder2";
            this.txtInFolder2.ReadOnly = true;
            this.txtInFolder2.Size = new System.Drawing.Size(254, 28);
            this.txtInFolder2.TabIndex = 77;
            // 
            // btnspecFolder2
            // 
            this.btnspecFolder2.Style = ComponentFactory.Krypton.Toolkit.PaletteButtonStyle.Standalone;
            this.btnspecFolder2.Text = ". . .";
            this.btnspecFolder2.UniqueName = "A784A4B83D8E4E6AA784A4B83D8E4E6A";
            this.btnspecFolder2.Click += new System.EventHandler(this.btnspecFolder2_Click);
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
            this.dgvFiles2.Size = new System.Drawing.Size(256, 262);
            this.dgvFiles2.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this.dgvFiles2.StateCommon.BackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)40;
            this.dgvFiles2.TabIndex = 73;
            this.dgvFiles2.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvFiles_RowsRemoved);
            // 
            // ColFilenames2
            // 
            this.ColFilenames2.HeaderText = "File names (folder 2)";
            this.ColFilenames2.Name = "ColFilenames2";
            this.ColFilenames2.ReadOnly = true;
            // 
            // txtInFolder1
            // 
            this.txtInFolder1.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnspecFolder1});
            this.txtInFolder1.Location = new System.Drawing.Point(34, 148);
            this.txtInFolder1.Name = "txtInFolder1";
            this.txtInFolder1.ReadOnly = true;
            this.txtInFolder1.Size = new System.Drawing.Size(254, 28);
            this.txtInFolder1.TabIndex = 76;
            // 
            // btnspecFolder1
            // 
            this.btnspecFolder1.Style = ComponentFactory.Krypton.Toolkit.PaletteButtonStyle.Standalone;
            this.btnspecFolder1.Text = ". . .";
            this.btnspecFolder1.UniqueName = "A784A4B83D8E4E6AA784A4B83D8E4E6A";
            this.btnspecFolder1.Click += new System.EventHandler(this.btnspecFolder1_Click);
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
            this.dgvFiles1.Size = new System.Drawing.Size(256, 262);
            this.dgvFiles1.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this.dgvFiles1.StateCommon.BackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)40;
            this.dgvFiles1.TabIndex = 72;
            this.dgvFiles1.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvFiles_RowsRemoved);
            // 
            // ColFilename1
            // 
            this.ColFilename1.HeaderText = "File names (folder 1)";
            this.ColFilename1.Name = "ColFilename1";
            this.ColFilename1.ReadOnly = true;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Location = new System.Drawing.Point(13, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(578, 41);
            this.label1.TabIndex = 81;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(34, 122);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(236, 20);
            this.kryptonLabel2.TabIndex = 80;
            this.kryptonLabel2.Values.Text = "Select the two folders to compare files in:";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(310, 508);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 75;
            this.btnCancel.Values.Text = "Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOk.Location = new System.Drawing.Point(198, 508);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 25);
            this.btnOk.TabIndex = 74;
            this.btnOk.Values.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.TitleControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(183, 23);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(207, 29);
            this.kryptonLabel1.TabIndex = 10;
            this.kryptonLabel1.Values.Text = "Dataset Compare Tool";
            // 
            // FrmCompareDatasets
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 555);
            this.Controls.Add(this.kryptonPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmCompareDatasets";
            this.Text = "Compare Datasets";
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles1)).EndInit();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private System.Windows.Forms.Label label1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtInFolder2;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnspecFolder2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtInFolder1;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnspecFolder1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOk;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgvFiles2;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColFilenames2;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dgvFiles1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColFilename1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox sortVarChkBox;
        private System.Windows.Forms.ToolTip toolTip1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnRemoveFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox sortObsChkBox;
    }
}
