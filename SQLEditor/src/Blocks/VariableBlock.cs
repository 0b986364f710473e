/*
 * A block for one table column; its SQL is the bare column name.
 */
using SQLProcessing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// Names a column of the editor's table; its SQL is the column name.
    /// </summary>
    public class VariableBlock : BaseBlock
    {
        public SQLDataColumn DataColumn { get; private set; }
        public override string Label
        {
            // The column's label, so an option can also be found by it.
            get { return DataColumn.Label; }
        }

        public VariableBlock(SQLDataColumn DataColumn)
        {
            this.DataColumn = DataColumn;
            FriendlyName = DataColumn.Name;
            Foreground = new SolidColorBrush(Colors.SteelBlue);
            BlockDeleteButton deleteButton = new BlockDeleteButton { VerticalAlignment = VerticalAlignment.Center };
            // Puts back the block this one replaced, or an empty expression if there is none.
            deleteButton.Click += (s, e) => OnRemove();
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = DataColumn.Name, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) });
            panel.Children.Add(deleteButton);
            Content = panel;
        }

        protected override void OnAdd()
        {
        }

        public override string ToSQL()
        {
            // Written as it stands, with no quoting or brackets added.
            return DataColumn.Name;
        }
    }
}
