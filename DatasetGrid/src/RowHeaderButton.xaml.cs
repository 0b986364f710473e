using CommonWPF.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DatasetGrid
{
    /// <summary>
    /// Interaction logic for RowHeaderButton.xaml
    /// </summary>
    public partial class RowHeaderButton : UserControl
    {
        public static readonly DependencyProperty IsCellSelectedProperty =
            DependencyProperty.Register(nameof(IsCellSelected), typeof(bool), typeof(RowHeaderButton), new PropertyMetadata(false, IsCellSelectedChanged));

        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromRgb(223, 243, 244));

        private DataGrid _grid;

        /// <summary>
        /// Raised on a left mouse press; the row headers column starts a row selection with it.
        /// </summary>
        public event Action<RowHeaderButton> Pressed;

        /// <summary>
        /// Whether a selected cell lies in this header's row; the header is then highlighted.
        /// </summary>
        public bool IsCellSelected
        {
            get => (bool)GetValue(IsCellSelectedProperty);
            set => SetValue(IsCellSelectedProperty, value);
        }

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

        /// <summary>
        /// The row this header stands for: its position among the realised containers, mapped
        /// through the generator to an item index (as Cell.GetIndex does); -1 when not realised.
        /// </summary>
        public int GetIndex(RowHeadersColumn parent)
        {
            for (int p = 0; p < parent.ItemsPanel.Children.Count; p++)
            {
                if (parent.ItemsPanel.Children[p].FindChild<RowHeaderButton>() == this)
                {
                    return parent.ItemsPanel.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(p, 0));
                }
            }
            return -1;
        }

        /// <summary>
        /// The row header under the mouse pointer, or null.
        /// </summary>
        public static RowHeaderButton AtMouse()
        {
            DependencyObject obj = Mouse.DirectlyOver as DependencyObject;

            if (obj == null)
            {
                return null;
            }

            return (obj as RowHeaderButton) ?? obj.FindParent<RowHeaderButton>();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Pressed?.Invoke(this);
        }

        private static void IsCellSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (RowHeaderButton)sender;
            button.Background = button.IsCellSelected ? SelectedBrush : Brushes.WhiteSmoke;
        }
    }
}
