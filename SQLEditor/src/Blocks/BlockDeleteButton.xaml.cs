/*
 * Delete button whose visibility is bound to the IsRemovable flag of the closest enclosing
 * BaseBlock, so inside nested blocks it follows the innermost one. True shows the button and false
 * collapses it.
 */
using CommonWPF.Extensions;
using Microsoft.Windows.Themes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SQLEditor.Blocks
{
    public partial class BlockDeleteButton : Button
    {
        public BlockDeleteButton()
        {
            InitializeComponent();
            // Hidden while the block it belongs to is not removable.
            SetBinding(VisibilityProperty, new Binding("IsRemovable") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(BaseBlock), 1), Converter = new BooleanToVisibilityConverter() });
        }
    }
}
