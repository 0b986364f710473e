/*
 * A grouping control whose children live in a panel named ChildrenHost from its XAML. That panel's
 * collection is exposed as the read-only Children property, and the ContentProperty attribute
 * routes XAML content into it. Header holds an optional caption, null by default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RibbonBar
{
    /// <summary>
    /// Interaction logic for RibbonGroup.xaml
    /// </summary>
    [ContentProperty("Children")]
    public partial class RibbonGroup : UserControl
    {
        public static readonly DependencyPropertyKey ChildrenProperty =
            DependencyProperty.RegisterReadOnly("Children", typeof(UIElementCollection), typeof(RibbonGroup), new PropertyMetadata());

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(RibbonGroup), new PropertyMetadata(null));

        public UIElementCollection Children
        {
            get { return (UIElementCollection)GetValue(ChildrenProperty.DependencyProperty); }
            private set { SetValue(ChildrenProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public RibbonGroup()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates ChildrenHost; the private setter
            // writes through the read-only key.
            Children = ChildrenHost.Children;
        }
    }
}
