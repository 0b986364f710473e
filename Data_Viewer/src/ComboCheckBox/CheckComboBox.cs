/*
 * A combo box whose items are shown as check boxes bound to each Item's IsChecked and Name. Toggle
 * events from those check boxes bubble up to the box. It then rebuilds Text from the ticked items
 * and, when an item is ticked, raises its own Checked event.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ComboCheckBox
{
    /// <summary>
    /// A combo box of Items, each shown as a check box. Ticking or unticking one sets Text to the
    /// ticked names (", " between them); ticking one also raises Checked.
    /// </summary>
    public class CheckComboBox : ComboBox
    {
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            "Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckComboBox));

        /// <summary>
        /// Hides ComboBox.Text with a separate property that binds two-way by default, so a bound
        /// source receives the joined names.
        /// </summary>
        public static new readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CheckComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public new string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool DropDownOpen
        {
            get { return IsDropDownOpen; }
            set { IsDropDownOpen = value; }
        }

        public CheckComboBox()
        {
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
            box.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            this.ItemTemplate = new DataTemplate { VisualTree = box };

            // Handled on the combo box itself because the checked and unchecked events bubble up
            // from every item's check box.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(Item_Toggled));
            AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(Item_Toggled));
        }

        private void Item_Toggled(object sender, RoutedEventArgs e)
        {
            // Ignores toggle events that do not come from a check box, such as the combo box's own
            // drop-down toggle button.
            if (!(e.OriginalSource is CheckBox))
                return;

            // Items that are not Item are skipped, and the order follows Items. Ticked A and C out
            // of A, B, C give "A, C"; no ticks give an empty string.
            this.Text = string.Join(", ", this.Items.OfType<Item>().Where(i => i.IsChecked).Select(i => i.Name));

            if (e.RoutedEvent == ToggleButton.CheckedEvent)
                RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }
    }
}
