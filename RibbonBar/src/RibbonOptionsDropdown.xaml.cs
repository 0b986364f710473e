/*
 * A dropdown control whose options are elements in the ItemsHost panel, reached through the
 * read-only Items collection, which also receives XAML content via ContentProperty. Choosing an
 * option means setting SelectedItem; the change callback then copies that item's Content into
 * DisplayedContent. DisplayedContent is a snapshot rather than a binding, so later edits to the
 * selected item's Content are not picked up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RibbonBar
{
    /// <summary>
    /// Interaction logic for RibbonOptionsDropdown.xaml
    /// </summary>
    [ContentProperty("Items")]
    public partial class RibbonOptionsDropdown : UserControl
    {
        public static readonly DependencyPropertyKey ItemsProperty =
            DependencyProperty.RegisterReadOnly("Items", typeof(UIElementCollection), typeof(RibbonOptionsDropdown), new PropertyMetadata());

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(ContentControl), typeof(RibbonOptionsDropdown), new PropertyMetadata(null, SelectedItemChanged));

        public static readonly DependencyProperty DisplayedContentProperty =
            DependencyProperty.Register("DisplayedContent", typeof(object), typeof(RibbonOptionsDropdown), new PropertyMetadata(null));

        public UIElementCollection Items
        {
            get { return (UIElementCollection)GetValue(ItemsProperty.DependencyProperty); }
            private set { SetValue(ItemsProperty, value); }
        }

        public ContentControl SelectedItem
        {
            get { return (ContentControl)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object DisplayedContent
        {
            get { return GetValue(DisplayedContentProperty); }
            set { SetValue(DisplayedContentProperty, value); }
        }

        public RibbonOptionsDropdown()
        {
            InitializeComponent();
            // Done after InitializeComponent, since ItemsHost exists only once the XAML has been
            // loaded.
            Items = ItemsHost.Children;
            
        }

        static void SelectedItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var ro = (RibbonOptionsDropdown) o;
            // Clearing the selection also clears the displayed content. The callback runs only
            // when SelectedItem changes value, so reassigning the same item does not refresh it.
            ro.DisplayedContent = ro.SelectedItem == null ? null : ro.SelectedItem.Content;
        }
    }
}
