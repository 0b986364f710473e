using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace RibbonBar
{
    /// <summary>
    /// Tab control of the ribbon. Ordinary tabs show their groups in the content area; a
    /// RibbonDropDownTab opens its content in a drop-down under the tab instead.
    /// </summary>
    public class Ribbon : TabControl
    {
        /// <summary>
        /// Two-way, so a view model can close the drop-down and learn when it closes.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        readonly Popup _dropDown;
        readonly ContentPresenter _dropDownContent = new ContentPresenter();
        /// <summary>
        /// The tab whose press closed the drop-down (a click outside closes it on mouse-down),
        /// so the mouse-up on that tab does not open it again.
        /// </summary>
        RibbonDropDownTab _closedByPress;

        public Ribbon()
        {
            _dropDown = new Popup() { StaysOpen = false, Placement = PlacementMode.Bottom, Child = new Border() { Background = SystemColors.MenuBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = _dropDownContent } };
            _dropDown.SetBinding(Popup.IsOpenProperty, new Binding("IsDropDownOpen") { Source = this, Mode = BindingMode.TwoWay });
            _dropDown.Closed += (s, e) =>
            {
                RibbonDropDownTab tab = _dropDown.PlacementTarget as RibbonDropDownTab;
                _closedByPress = tab != null && Mouse.LeftButton == MouseButtonState.Pressed && new Rect(tab.RenderSize).Contains(Mouse.GetPosition(tab)) ? tab : null;
            };
        }

        /// <summary>
        /// Opens the tab's content in the drop-down under it, or closes the drop-down when it is
        /// already open for this tab.
        /// </summary>
        public void DropDownTab(RibbonDropDownTab tab)
        {
            bool wasOpen = (IsDropDownOpen && _dropDown.PlacementTarget == tab) || _closedByPress == tab;
            _closedByPress = null;
            if (wasOpen)
            {
                IsDropDownOpen = false;
                return;
            }
            _dropDownContent.Content = tab.Content;
            _dropDown.PlacementTarget = tab;
            IsDropDownOpen = true;
        }

        /// <summary>
        /// A drop-down tab never keeps the selection: its content belongs in the drop-down, and
        /// an element can be shown in one place only. The content area stays on the last ordinary
        /// tab, or the first one when there was none.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedItem is RibbonDropDownTab)
            {
                SelectedItem = e.RemovedItems.OfType<object>().Concat(Items.OfType<object>()).FirstOrDefault(i => !(i is RibbonDropDownTab));
                return;
            }
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Makes the runtime load this assembly, which a host calls before it starts a second
        /// application domain.
        /// </summary>
        public static void LoadAssembly()
        {
        }
    }
}
