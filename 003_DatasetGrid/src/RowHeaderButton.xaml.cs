using System;
using System.Windows;
using System.Windows.Controls;

namespace DatasetGrid
{
    /// <summary>
    /// Interaction logic for RowHeaderButton.xaml
    /// </summary>
    public partial class RowHeaderButton : UserControl
    {
        private DataGrid _grid;

        public DataGrid Grid
        {
            get
            {
                // The lookup repeats on each access until a parent DataGrid is found, then it is
                // cached.
                if (_grid == null)
                {
                    _grid = this.FindParent<DataGrid>();
                }
                return _grid;
            }
        }

        public int RowNumber
        {
            // Non-numeric text, including empty, reads as 0.
            get => int.TryParse(_default.Text, out int result) ? result : 0;
            set => _default.Text = value.ToString();
        }

        public RowHeaderButton()
        {
            InitializeComponent();
        }

        public int GetIndex(RowHeadersColumn parent) => parent.ItemsPanel.Children.IndexOf(this);
    }
}
