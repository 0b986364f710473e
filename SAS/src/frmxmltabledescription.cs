/*
 * Dialog that collects a SAS input path and an output XML path, then passes both to
 * CsSAS.ExportDataSetPropertiesFromSASAsXml. The input is either a single .sas7bdat dataset or a
 * library folder, depending on which radio button is checked. The two picker buttons embedded in
 * the text boxes fill those fields, falling back to the folder given to the constructor when the
 * typed path offers no usable starting point. OK checks the fields in order and stops at the first
 * failure with an info message. It closes the form only after the export call returns.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

namespace SAS
{
	public class FrmXmlTableDescription : KryptonForm
	{
		/// <summary>
		/// Fallback starting folder for both pickers when the typed paths give none.
		/// </summary>
		private string datafolder;
		private System.ComponentModel.IContainer components;
		private KryptonPanel kryptonPanel1;
		private KryptonLabel kryptonLabel3;
		private KryptonTextBox txtxmlpath;
		private ButtonSpecAny btnOpenXml;
		private KryptonLabel kryptonLabel2;
		private KryptonGroupBox kryptonGroupBox1;
		private KryptonRadioButton rdodataset;
		private KryptonRadioButton rdolib;
		private KryptonLabel kryptonLabel1;
		private KryptonTextBox txtdatapath;
		private ButtonSpecAny btnSelectData;
		private KryptonButton btnCancel;
		private KryptonButton btnOk;

		public FrmXmlTableDescription(string datafolder)
		{
			InitializeComponent();
			this.datafolder = datafolder;
		}
		
		void btnSelectData_Click(object sender, EventArgs e)
		{
			if (rdodataset.Checked)
			{
				OpenFileDialog d = new OpenFileDialog();
				d.Filter = "SAS datasets (*.sas7bdat)|*.sas7bdat";
				if (d.ShowDialog() == DialogResult.OK)
				{
					if (File.Exists(d.FileName))
					{
						txtdatapath.Text = d.FileName;
					}
				}
			}
			else if (rdolib.Checked)
			{
				FolderBrowserDialog d = new FolderBrowserDialog();
				// Browsing starts from the typed path: a folder is used as it is, a file's parent
				// folder is used instead, and anything else falls back to the constructor folder.
				if (txtdatapath.Text.Length > 0)
				{
					if (Directory.Exists(txtdatapath.Text))
					{
						d.SelectedPath = txtdatapath.Text;
					}
					else if (File.Exists(txtdatapath.Text))
					{
						FileInfo fi = new FileInfo(txtdatapath.Text);
						d.SelectedPath = fi.DirectoryName;
					}
					else
					{
						d.SelectedPath = datafolder;
					}
				}
				else
				{
					d.SelectedPath = datafolder;
				}
				if (d.ShowDialog() == DialogResult.OK)
				{
					if (Directory.Exists(d.SelectedPath))
					{
						txtdatapath.Text = d.SelectedPath;
					}
				}
			}
		}

		void btnOpenXml_Click(object sender, EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = "XML files (*.xml)|*.xml";
			// The initial folder comes from the XML path first, then the data path, taking the
			// directory part of either; for example, typing C:\data\lib with no XML path opens the
			// dialog in C:\data.
			if (txtxmlpath.Text.Length > 0)
			{
				FileInfo fi = new FileInfo(txtxmlpath.Text);
				if (fi.Directory.Exists)
				{
					d.InitialDirectory = fi.DirectoryName;
				}
				else
				{
					d.InitialDirectory = datafolder;
				}
			}
			else if (txtdatapath.Text.Length > 0)
			{
				FileInfo fi = new FileInfo(txtdatapath.Text);
				if (fi.Directory.Exists)
				{
					d.InitialDirectory = fi.DirectoryName;
				}
				else
				{
					d.InitialDirectory = datafolder;
				}
			}
			else
			{
				d.InitialDirectory = datafolder;
			}
			d.FileName = "DataProperties.xml";
			if (d.ShowDialog() == DialogResult.OK)
			{
				txtxmlpath.Text = d.FileName;
			}
		}
		
		private void btnOk_Click(object sender, EventArgs e)
		{
			if (txtdatapath.Text.Trim().Length.Equals(0))
			{
				Message.InfoMessage("Please select an input data path");
				return;
			}
			if (rdodataset.Checked)
			{
				// The extension check trims and lowercases the text, so a name like X.SAS7BDAT
				// passes.
				if (!File.Exists(txtdatapath.Text) || !txtdatapath.Text.Trim().ToLower().EndsWith(".sas7bdat"))
				{
					Message.InfoMessage("Please select an input dataset path ending by .sas7bdat");
					return;
				}
			}
			if (rdolib.Checked)
			{
				if (!Directory.Exists(txtdatapath.Text))
				{
					Message.InfoMessage("Please select an input data directory");
					return;
				}
			}
			// Only the extension is checked here; the XML file does not need to exist yet.
			if (txtxmlpath.Text.Trim().Length.Equals(0) || !txtxmlpath.Text.ToLower().EndsWith(".xml"))
			{
				Message.InfoMessage("Please select an output XML file path");
				return;
			}
			CsSAS.ExportDataSetPropertiesFromSASAsXml(txtdatapath.Text, txtxmlpath.Text, "");
			Close();
		}
		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			kryptonPanel1 = new KryptonPanel();
			txtdatapath = new KryptonTextBox();
			btnSelectData = new ButtonSpecAny();
			btnCancel = new KryptonButton();
			btnOk = new KryptonButton();
			kryptonLabel1 = new KryptonLabel();
			kryptonGroupBox1 = new KryptonGroupBox();
			rdolib = new KryptonRadioButton();
			rdodataset = new KryptonRadioButton();
			kryptonLabel2 = new KryptonLabel();
			kryptonLabel3 = new KryptonLabel();
			txtxmlpath = new KryptonTextBox();
			btnOpenXml = new ButtonSpecAny();
			((System.ComponentModel.ISupportInitialize)kryptonPanel1).BeginInit();
			kryptonPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)kryptonGroupBox1).BeginInit();
			kryptonGroupBox1.Panel.SuspendLayout();
			kryptonGroupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// kryptonPanel1
			// 
			kryptonPanel1.Controls.Add(kryptonLabel3);
			kryptonPanel1.Controls.Add(txtxmlpath);
			kryptonPanel1.Controls.Add(kryptonLabel2);
			kryptonPanel1.Controls.Add(kryptonGroupBox1);
			kryptonPanel1.Controls.Add(kryptonLabel1);
			kryptonPanel1.Controls.Add(txtdatapath);
			kryptonPanel1.Dock = DockStyle.Fill;
			kryptonPanel1.Location = new Point(0, 0);
			kryptonPanel1.Name = "kryptonPanel1";
			kryptonPanel1.Size = new Size(712, 228);
			kryptonPanel1.TabIndex = 0;
			// 
			// txtdatapath
			// 
			txtdatapath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtdatapath.ButtonSpecs.AddRange(new ButtonSpecAny[] { btnSelectData });
			txtdatapath.Location = new Point(124, 108);
			txtdatapath.Name = "txtdatapath";
			txtdatapath.Size = new Size(567, 26);
			txtdatapath.TabIndex = 14;
			// 
			// btnSelectData
			// 
			btnSelectData.Image = SAS.Properties.Resources.folder;
			btnSelectData.Style = PaletteButtonStyle.Standalone;
			btnSelectData.UniqueName = "8A4D1C2333654BC10E98CE753B2B2C1B";
			btnSelectData.Click += new EventHandler(btnSelectData_Click);
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Bottom;
			btnCancel.Location = new Point(366, 192);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(99, 30);
			btnCancel.TabIndex = 13;
			btnCancel.Values.Text = "Cancel";
			btnCancel.Click += new EventHandler(btnCancel_Click);
			// 
			// btnOk
			// 
			btnOk.Anchor = AnchorStyles.Bottom;
			btnOk.Location = new Point(248, 192);
			btnOk.Name = "btnOk";
			btnOk.Size = new Size(99, 30);
			btnOk.TabIndex = 12;
			btnOk.Values.Text = "OK";
			btnOk.Click += new EventHandler(btnOk_Click);
			// 
			// kryptonLabel1
			// 
			kryptonLabel1.Anchor = AnchorStyles.Top;
			kryptonLabel1.LabelStyle = LabelStyle.TitleControl;
			kryptonLabel1.Location = new Point(194, 9);
			kryptonLabel1.Name = "kryptonLabel1";
			kryptonLabel1.Size = new Size(324, 29);
			kryptonLabel1.TabIndex = 15;
			kryptonLabel1.Values.Text = "Export XML description of SAS data";
			// 
			// kryptonGroupBox1
			// 
			kryptonGroupBox1.Location = new Point(255, 44);
			kryptonGroupBox1.Name = "kryptonGroupBox1";
			kryptonGroupBox1.Panel.Controls.Add(rdodataset);
			kryptonGroupBox1.Panel.Controls.Add(rdolib);
			kryptonGroupBox1.Size = new Size(203, 48);
			kryptonGroupBox1.TabIndex = 16;
			kryptonGroupBox1.Text = "Export";
			kryptonGroupBox1.Values.Heading = "Export";
			// 
			// rdolib
			// 
			rdolib.Checked = true;
			rdolib.Location = new Point(28, 1);
			rdolib.Name = "rdolib";
			rdolib.Size = new Size(59, 20);
			rdolib.TabIndex = 0;
			rdolib.Values.Text = "Library";
			// 
			// rdodataset
			// 
			rdodataset.Location = new Point(106, 1);
			rdodataset.Name = "rdodataset";
			rdodataset.Size = new Size(64, 20);
			rdodataset.TabIndex = 1;
			rdodataset.Values.Text = "Dataset";
			// 
			// kryptonLabel2
			// 
			kryptonLabel2.Location = new Point(21, 110);
			kryptonLabel2.Name = "kryptonLabel2";
			kryptonLabel2.Size = new Size(97, 20);
			kryptonLabel2.TabIndex = 17;
			kryptonLabel2.Values.Text = "Input data path:";
			// 
			// kryptonLabel3
			// 
			kryptonLabel3.Location = new Point(10, 140);
			kryptonLabel3.Name = "kryptonLabel3";
			kryptonLabel3.Size = new Size(108, 20);
			kryptonLabel3.TabIndex = 19;
			kryptonLabel3.Values.Text = "Output XML path:";
			// 
			// txtxmlpath
			// 
			txtxmlpath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtxmlpath.ButtonSpecs.AddRange(new ButtonSpecAny[] { btnOpenXml });
			txtxmlpath.Location = new Point(124, 140);
			txtxmlpath.Name = "txtxmlpath";
			txtxmlpath.Size = new Size(567, 26);
			txtxmlpath.TabIndex = 18;
			// 
			// btnOpenXml
			// 
			btnOpenXml.Image = SAS.Properties.Resources.folder;
			btnOpenXml.Style = PaletteButtonStyle.Standalone;
			btnOpenXml.UniqueName = "8A4D1C2333654BC10E98CE753B2B2C1B";
			btnOpenXml.Click += new EventHandler(btnOpenXml_Click);
			// 
			// FrmXmlTableDescription
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(712, 228);
			Controls.Add(btnCancel);
			Controls.Add(btnOk);
			Controls.Add(kryptonPanel1);
			Name = "FrmXmlTableDescription";
			Text = "FrmXmlTableDescription";
			((System.ComponentModel.ISupportInitialize)kryptonPanel1).EndInit();
			kryptonPanel1.ResumeLayout(false);
			kryptonPanel1.PerformLayout();
			kryptonGroupBox1.Panel.ResumeLayout(false);
			kryptonGroupBox1.Panel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)kryptonGroupBox1).EndInit();
			kryptonGroupBox1.ResumeLayout(false);
			ResumeLayout(false);
		}

	}
}
