/*
 * Bare user control giving its XAML a bindable Header string to show above a group of options.
 */
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views.Windows.Options
{
    /// <summary>
    /// Interaction logic for OptionsGroup.xaml
    /// </summary>
    public partial class OptionsGroup : UserControl
    {
        /// <summary>
        /// No default metadata is passed, so Header starts as null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = 
            DependencyProperty.Register("Header", typeof(string), typeof(OptionsGroup));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public OptionsGroup()
        {
            InitializeComponent();
        }
    }
}
