namespace SAS
{
    partial class FrmDistinctValues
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDistinctValues));
            this.dgvvalues = new System.Windows.Forms.DataGridView();
            this.ColValues = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cellcontextmenu = new ComponentFactory.Krypton.Toolkit.KryptonContextMenu();
            this.ctxMenuItems = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
            this.ctxCopyValues = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
            this.ctxFilterBySelection = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
            this.lblcount = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvvalues)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvvalues
            // 
            this.dgvvalues.AllowUserToAddRows = false;
            this.dgvvalues.AllowUserToResizeColumns = false;
            this.dgvvalues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvvalues.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvvalues.BackgroundColor = System.Drawing.Color.White;
            this.dgvvalues.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgvvalues.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvvalues.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColValues});
            this.dgvvalues.Location = new System.Drawing.Point(12, 12);
            this.dgvvalues.Name = "dgvvalues";
            this.dgvvalues.ReadOnly = true;
            this.dgvvalues.RowHeadersVisible = false;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            this.dgvvalues.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvvalues.Size = new System.Drawing.Size(233, 300);
            this.dgvvalues.TabIndex = 0;
            this.dgvvalues.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvvalues_CellMouseClick);
            this.dgvvalues.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvvalues_CellMouseDoubleClick);
            this.dgvvalues.SelectionChanged += new System.EventHandler(this.dgvvalues_SelectionChanged);
            // 
            // ColValues
            // 
            this.ColValues.HeaderText = "Values";
            this.ColValues.Name = "ColValues";
            this.ColValues.ReadOnly = true;
            // 
            // cellcontextmenu
            // 
            this.cellcontextmenu.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.ctxMenuItems});
            // 
            // ctxMenuItems
            // 
            this.ctxMenuItems.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.ctxCopyValues,
            this.ctxFilterBySelection});
            // 
            // ctxCopyValues
            // 
            this.ctxCopyValues.Image = global::SAS.Properties.Resources.page_copy;
            this.ctxCopyValues.Text = "Copy selection";
            this.ctxCopyValues.Click += new System.EventHandler(this.ctxCopyValues_Click);
            // 
            // ctxFilterBySelection
            // 
            this.ctxFilterBySelection.Image = global::SAS.Properties.Resources._1355412304_filter;
            this.ctxFilterBySelection.Text = "Filter data by selection";
            this.ctxFilterBySelection.Visible = false;
            this.ctxFilterBySelection.Click += new System.EventHandler(this.ctxFilterBySelection_Click);
            // 
            // lblcount
            // 
            this.lblcount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblcount.Location = new System.Drawing.Point(12, 316);
            this.lblcount.Name = "lblcount";
            this.lblcount.Size = new System.Drawing.Size(167, 20);
            this.lblcount.TabIndex = 1;
            this.lblcount.Values.Text = "XX observations, XX selected";
            // 
            // FrmDistinctValues
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 339);
            this.Controls.Add(this.lblcount);
            this.Controls.Add(this.dgvvalues);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmDistinctValues";
            this.Text = "Distinct values";
            ((System.ComponentModel.ISupportInitialize)(this.dgvvalues)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dgvvalues;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColValues;
        private ComponentFactory.Krypton.Toolkit.KryptonContextMenu cellcontextmenu;
        private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems ctxMenuItems;
        private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem ctxCopyValues;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblcount;
        private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem ctxFilterBySelection;
    }
}
