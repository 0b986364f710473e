/*
 * Code-behind for a WPF control that shows a DataFilter and offers an edit command. Filter,
 * EditCommand and CommandParameter are dependency properties so that XAML can bind them, and
 * clicking the control's button raises Cleared.
 */
namespace DatasetGrid
{
    using DataModel.Data.Filters;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for FilterBar.xaml
    /// </summary>
    public partial class FilterBar : UserControl
    {
        public DataFilter Filter
        {
            get { return (DataFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the default is null and changes run no callback.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(DataFilter), typeof(FilterBar));

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }
        public static readonly DependencyProperty EditCommandProperty = DependencyProperty.Register("EditCommand", typeof(ICommand), typeof(FilterBar));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(FilterBar));

        public event RoutedEventHandler Cleared;

        public FilterBar()
        {
            InitializeComponent();
        }

        private void FlatButton_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the clicked button as sender along with the original event args. The
            // control does not reset Filter itself; that is left to Cleared handlers.
            if (Cleared != null) Cleared(sender, e);
        }
    }
}
