using CommonWPF.Extensions;
using Microsoft.Windows.Themes;
using System.Windows;
using System.Windows.Controls;

namespace SQLEditor.Blocks
{
    public partial class BlockDeleteButton : Button
    {
        /// <summary>
        /// The "X" button blocks use to remove themselves.
        /// </summary>
        public BlockDeleteButton()
        {
            InitializeComponent();
        }
    }
}
