using ComponentFactory.Krypton.Toolkit;

namespace SAS
{
    partial class FrmVarProperties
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmVarProperties));
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.rdoVarTypeChar = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rdoVarTypeNum = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.slblVarInformat = new Components.UcSelectableLabel();
            this.slblVarFormat = new Components.UcSelectableLabel();
            this.slblVarLen = new Components.UcSelectableLabel();
            this.slblLabel = new Components.UcSelectableLabel();
            this.slblVarName = new Components.UcSelectableLabel();
            this.SuspendLayout();
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.TitleControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(126, 12);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(179, 29);
            this.kryptonLabel1.TabIndex = 0;
            this.kryptonLabel1.Values.Text = "Variable properties";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.Location = new System.Drawing.Point(170, 239);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 25);
            this.btnClose.TabIndex = 1;
            this.btnClose.Values.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(24, 61);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(46, 20);
            this.kryptonLabel2.TabIndex = 2;
            this.kryptonLabel2.Values.Text = "Name:";
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(24, 87);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(42, 20);
            this.kryptonLabel3.TabIndex = 4;
            this.kryptonLabel3.Values.Text = "Label:";
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(24, 113);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(51, 20);
            this.kryptonLabel4.TabIndex = 6;
            this.kryptonLabel4.Values.Text = "Length:";
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(24, 139);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(52, 20);
            this.kryptonLabel5.TabIndex = 8;
            this.kryptonLabel5.Values.Text = "Format:";
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(24, 165);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(60, 20);
            this.kryptonLabel6.TabIndex = 10;
            this.kryptonLabel6.Values.Text = "Informat:";
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(24, 191);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(39, 20);
            this.kryptonLabel7.TabIndex = 12;
            this.kryptonLabel7.Values.Text = "Type:";
            // 
            // rdoVarTypeChar
            // 
            this.rdoVarTypeChar.Enabled = false;
            this.rdoVarTypeChar.Location = new System.Drawing.Point(83, 192);
            this.rdoVarTypeChar.Name = "rdoVarTypeChar";
            this.rdoVarTypeChar.Size = new System.Drawing.Size(75, 20);
            this.rdoVarTypeChar.TabIndex = 13;
            this.rdoVarTypeChar.Values.Text = "Character";
            // 
            // rdoVarTypeNum
            // 
            this.rdoVarTypeNum.Enabled = false;
            this.rdoVarTypeNum.Location = new System.Drawing.Point(164, 192);
            this.rdoVarTypeNum.Name = "rdoVarTypeNum";
            this.rdoVarTypeNum.Size = new System.Drawing.Size(69, 20);
            this.rdoVarTypeNum.TabIndex = 14;
            this.rdoVarTypeNum.Values.Text = "Numeric";
            // 
            // slblVarInformat
            // 
            this.slblVarInformat.BackColor = System.Drawing.SystemColors.Control;
            this.slblVarInformat.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slblVarInformat.Location = new System.Drawing.Point(86, 169);
            this.slblVarInformat.Name = "slblVarInformat";
            this.slblVarInformat.ReadOnly = true;
            this.slblVarInformat.Size = new System.Drawing.Size(310, 13);
            this.slblVarInformat.TabIndex = 11;
            this.slblVarInformat.TabStop = false;
            // 
            // slblVarFormat
            // 
            this.slblVarFormat.BackColor = System.Drawing.SystemColors.Control;
            this.slblVarFormat.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slblVarFormat.Location = new System.Drawing.Point(86, 143);
            this.slblVarFormat.Name = "slblVarFormat";
            this.slblVarFormat.ReadOnly = true;
            this.slblVarFormat.Size = new System.Drawing.Size(310, 13);
            this.slblVarFormat.TabIndex = 9;
            this.slblVarFormat.TabStop = false;
            // 
            // slblVarLen
            // 
            this.slblVarLen.BackColor = System.Drawing.SystemColors.Control;
            this.slblVarLen.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slblVarLen.Location = new System.Drawing.Point(86, 117);
            this.slblVarLen.Name = "slblVarLen";
            this.slblVarLen.ReadOnly = true;
            this.slblVarLen.Size = new System.Drawing.Size(310, 13);
            this.slblVarLen.TabIndex = 7;
            this.slblVarLen.TabStop = false;
            // 
            // slblLabel
            // 
            this.slblLabel.BackColor = System.Drawing.SystemColors.Control;
            this.slblLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slblLabel.Location = new System.Drawing.Point(86, 91);
            this.slblLabel.Name = "slblLabel";
            this.slblLabel.ReadOnly = true;
            this.slblLabel.Size = new System.Drawing.Size(310, 13);
            this.slblLabel.TabIndex = 5;
            this.slblLabel.TabStop = false;
            // 
            // slblVarName
            // 
            this.slblVarName.BackColor = System.Drawing.SystemColors.Control;
            this.slblVarName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slblVarName.Location = new System.Drawing.Point(86, 65);
            this.slblVarName.Name = "slblVarName";
            this.slblVarName.ReadOnly = true;
            this.slblVarName.Size = new System.Drawing.Size(310, 13);
            this.slblVarName.TabIndex = 3;
            this.slblVarName.TabStop = false;
            // 
            // FrmVarProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(431, 277);
            this.Controls.Add(this.rdoVarTypeNum);
            this.Controls.Add(this.rdoVarTypeChar);
            this.Controls.Add(this.kryptonLabel7);
            this.Controls.Add(this.slblVarInformat);
            this.Controls.Add(this.kryptonLabel6);
            this.Controls.Add(this.slblVarFormat);
            this.Controls.Add(this.kryptonLabel5);
            this.Controls.Add(this.slblVarLen);
            this.Controls.Add(this.kryptonLabel4);
            this.Controls.Add(this.slblLabel);
            this.Controls.Add(this.kryptonLabel3);
            this.Controls.Add(this.slblVarName);
            this.Controls.Add(this.kryptonLabel2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.kryptonLabel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmVarProperties";
            this.Text = "Variable properties";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private KryptonLabel kryptonLabel1;
        private KryptonButton btnClose;
        private KryptonLabel kryptonLabel2;
        private Components.UcSelectableLabel slblVarName;
        private Components.UcSelectableLabel slblLabel;
        private KryptonLabel kryptonLabel3;
        private Components.UcSelectableLabel slblVarLen;
        private KryptonLabel kryptonLabel4;
        private Components.UcSelectableLabel slblVarFormat;
        private KryptonLabel kryptonLabel5;
        private Components.UcSelectableLabel slblVarInformat;
        private KryptonLabel kryptonLabel6;
        private KryptonLabel kryptonLabel7;
        private KryptonRadioButton rdoVarTypeChar;
        private KryptonRadioButton rdoVarTypeNum;
    }
}
