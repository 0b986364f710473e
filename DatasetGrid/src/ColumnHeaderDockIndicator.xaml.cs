/*
 * A border that shows itself only when a dragged column header's location matches its own
 * horizontal alignment. Setting DragHeaderLocation reruns the check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DatasetGrid {
    /// <summary>
    /// Interaction logic for ColumnHeaderDockIndicator.xaml
    /// </summary>
    public partial class ColumnHeaderDockIndicator : Border {
        
        /// <summary>
        /// Defaults to Stretch, and the callback runs on each change of value.
        /// </summary>
        public static readonly DependencyProperty DragHeaderLocationProperty =
        DependencyProperty.Register("DragHeaderLocation", typeof(HorizontalAlignment),
        typeof(ColumnHeaderDockIndicator),
        new PropertyMetadata(HorizontalAlignment.Stretch, DragHeaderLocationPropertyChanged));
        public HorizontalAlignment DragHeaderLocation {
            get { return (HorizontalAlignment)GetValue(DragHeaderLocationProperty); }
            set { SetValue(DragHeaderLocationProperty, value); }
        }

        public ColumnHeaderDockIndicator() {
            InitializeComponent();
        }

        static void DragHeaderLocationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            var ColumnHeaderDockIndicator = (ColumnHeaderDockIndicator)obj;
            // Hidden rather than Collapsed keeps its layout space. For example, an indicator
            // aligned Left becomes visible when DragHeaderLocation is set to Left and is hidden
            // for Right.
            ColumnHeaderDockIndicator.Visibility = (ColumnHeaderDockIndicator.DragHeaderLocation == ColumnHeaderDockIndicator.HorizontalAlignment ? Visibility.Visible : Visibility.Hidden);
        }
    }
}
