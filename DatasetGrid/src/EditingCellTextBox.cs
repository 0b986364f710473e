using System.Windows.Controls;

namespace DatasetGrid
{
    /// <summary>
    /// The text box that replaces a cell's text while the cell is edited.
    /// </summary>
    public class EditingCellTextBox : TextBox
    {
    }
}
