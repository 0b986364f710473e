/*
 * Displays one variable's properties read-only: the constructor keeps the given record, limits
 * resizing, then copies its name, label, length, formats and type into the controls.
 */
using System;
using System.Windows.Forms;
using static SAS.CsSAS;

namespace SAS
{
    public partial class FrmVarProperties : Form
    {
        private DataTableVarProperties varprop;

        public FrmVarProperties(DataTableVarProperties varprop)
        {
            this.InitializeComponent();
            this.varprop = varprop;
            // Size here is still the designer's size, so the form can only widen, up to three
            // times, and never resize vertically.
            this.MinimumSize = this.Size;
            this.MaximumSize = new System.Drawing.Size(this.Width * 3, this.Height);
            this.FillControls();
        }

        private void FillControls()
        {
            this.slblVarName.Text = this.varprop.Name;
            this.slblLabel.Text = this.varprop.Label;
            this.slblVarLen.Text = Convert.ToString(this.varprop.SAS_CHARACTER_OCTET_LENGTH);
            this.slblVarFormat.Text = this.varprop.Format;
            this.slblVarInformat.Text = this.varprop.Informat;
            // Any other type leaves both radio buttons unchecked.
            if (this.varprop.Type == SASVariableType.Character)
            {
                this.rdoVarTypeChar.Checked = true;
            }
            else if (this.varprop.Type == SASVariableType.Numeric)
            {
                this.rdoVarTypeNum.Checked = true;
            }
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
