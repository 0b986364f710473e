/*
 * Docks its children and, on load, freezes its MinWidth at the width it was first laid out with,
 * then switches DefChildrenVisibility from its default Hidden to Collapsed.
 */
using System.Windows;
using System.Windows.Controls;

namespace DatasetGrid
{
    class MaxSizeStackPanel : DockPanel
    {
        public static readonly DependencyProperty DefChildrenVisibilityProperty =
            DependencyProperty.Register("DefChildrenVisibility", typeof(Visibility), typeof(MaxSizeStackPanel), new PropertyMetadata(Visibility.Hidden));

        public Visibility DefChildrenVisibility
        {
            get { return (Visibility)GetValue(DefChildrenVisibilityProperty); }
            set { SetValue(DefChildrenVisibilityProperty, value); }
        }

        public MaxSizeStackPanel()
        {
            Loaded += MaxSizeStackPanel_Loaded;
        }

        void MaxSizeStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the panel re-enters the visual tree, and this early
            // return keeps such later loads from overwriting MinWidth.
            if (DefChildrenVisibility == Visibility.Collapsed) return;
            MinWidth = ActualWidth;
            DefChildrenVisibility = Visibility.Collapsed;
        }
    }
}
