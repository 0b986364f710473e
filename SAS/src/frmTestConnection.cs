/*
 * Checks a SAS dataset step by step and writes each step's result to the text box. The user picks
 * a .sas7bdat file, then Test opens an ADODB connection through the SAS local provider on the
 * file's folder and lists the column descriptions of the dataset. Each failure is reported in the
 * text box and ends the test early.
 */
using System;
using System.Windows.Forms;
using ADODB;

namespace SAS
{
    public partial class frmTestConnection : Form
    {
        public frmTestConnection()
        {
            InitializeComponent();
        }

        private void btnspecfolder_Click(object sender, EventArgs e)
        {
            OpenFileDialog OFD = new OpenFileDialog();
            OFD.Filter = "SAS Datasets (*.sas7bdat)|*.sas7bdat";
            if (OFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtfolder.Text = OFD.FileName;
            }
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text yields null; any other text is passed to FileInfo
            // exactly as typed.
            System.IO.FileInfo fi = txtfolder.Text.Trim().Length.Equals(0) ? null : new System.IO.FileInfo(txtfolder.Text);

            if (fi == null || !fi.Exists)
            {
                Message.InfoMessage("Please define a dataset path.");
                return;
            }
            rtxttest.Clear();
            rtxttest.AppendText("MDAC Version: " + Connection.MDACVersion());
            rtxttest.AppendText("\nLocal Data Provider Location: " + Connection.LDPInstLocation() + ".");
            rtxttest.AppendText("\n\nCreates ADODB connection...");
            ADODB.Connection con = new ConnectionClass();

            try
            {
                // The data source is the folder, not the file; the dataset is chosen later by name
                // in the schema query.
                con.Open("Provider=sas.LocalProvider.1;Data Source=" + fi.DirectoryName, "", "", (int)ConnectOptionEnum.adConnectUnspecified);
            }
            catch (Exception ex)
            {
                rtxttest.AppendText("\n\nAn error occurred:\n" + ex.Message);
                return;
            }


            rtxttest.AppendText("\n\nGet labels of dataset " + fi.Name + ": ");
            try
            {
                // Lowercasing first lets the extension match in any case: "Sales.SAS7BDAT" becomes
                // "sales.sas7bdat", then "sales", then "SALES".
                string dsname = fi.Name.ToLower().Replace(".sas7bdat", "").ToUpper();
                // The third restriction is the table name, so only column rows of this dataset
                // come back.
                ADODB.Recordset rs = con.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { null, null, dsname }, System.Type.Missing);
                while (rs.EOF != true)
                {
                    
                    object datasetdesc = rs.Fields["DESCRIPTION"].Value;
                    // Columns with no description come back as null or DBNull and are skipped.
                    if (datasetdesc != null && datasetdesc != DBNull.Value)
                    {
                        rtxttest.AppendText("\n" + datasetdesc.ToString());
                    }
                    
                    rs.MoveNext();
                }
                
            }
            catch (Exception ex)
            {
                rtxttest.AppendText("An error occurred:\n" + ex.Message);
                // The connection opened, so it is closed before the early return; the earlier
                // catch has nothing to close.
                con.Close();
                return;
            }
            con.Close();

            rtxttest.AppendText("\n\nLocal Data Provider Test Completed Successfully");
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
