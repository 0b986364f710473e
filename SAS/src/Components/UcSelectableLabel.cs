using System.Drawing;
using System.Windows.Forms;

namespace Components
{
    /// <summary>
    /// A borderless read-only text box that looks like a label, so its text can be selected and
    /// copied.
    /// </summary>
    public class UcSelectableLabel : TextBox
    {
        public UcSelectableLabel()
        {
            BorderStyle = BorderStyle.None;
            ReadOnly = true;
            TabStop = false;
            BackColor = SystemColors.Control;
        }
    }
}
