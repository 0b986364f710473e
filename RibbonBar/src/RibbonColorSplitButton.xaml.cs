/*
 * Code-behind for a split button that arranges rB and a ToggleButton in the Host grid and collects
 * extra content in PopupHost. The class is marked ContentProperty("Children"), and the constructor
 * points Children at PopupHost's own collection. As a result, elements written as the control's
 * content are added straight to PopupHost. Orientation rearranges Host the same way RibbonButton
 * does, with rB in the first cell and ToggleButton in the second. Color, Header, Command,
 * CommandParameter, ItemTemplate and ItemsSource have no change callbacks and only store values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace RibbonBar
{
    [ContentProperty("Children")]
    public partial class RibbonColorSplitButton : UserControl
    {
        /// <summary>
        /// Read-only registration. The public key is what SetValue needs, while reads go through
        /// ChildrenProperty.DependencyProperty, as the getter does. With no default given, the
        /// value is null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyPropertyKey ChildrenProperty = DependencyProperty.RegisterReadOnly("Children", typeof(UIElementCollection), typeof(RibbonColorSplitButton), new PropertyMetadata());
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", propertyType: typeof(System.Windows.Media.Brush), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", propertyType: typeof(string), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Defaults to Vertical. Because the callback fires only on a change, Host keeps its
        /// initial layout until Orientation is set to Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", propertyType: typeof(Orientation), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OrientationChanged)));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", propertyType: typeof(ICommand), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", propertyType: typeof(object), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", propertyType: typeof(DataTemplate), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", propertyType: typeof(IEnumerable), ownerType: typeof(RibbonColorSplitButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public UIElementCollection Children { get => (UIElementCollection)this.GetValue(ChildrenProperty.DependencyProperty); private set => this.SetValue(ChildrenProperty, value); }
        public System.Windows.Media.Brush Color { get => (System.Windows.Media.Brush)this.GetValue(ColorProperty); set => this.SetValue(ColorProperty, (System.Windows.Media.Brush)value); }
        public string Header { get => (string)this.GetValue(HeaderProperty); set => this.SetValue(HeaderProperty, value); }
        public Orientation Orientation { get => (Orientation)this.GetValue(OrientationProperty); set => this.SetValue(OrientationProperty, value); }
        public ICommand Command { get => (ICommand)this.GetValue(CommandProperty); set => this.SetValue(CommandProperty, value); }
        public object CommandParameter { get => this.GetValue(CommandParameterProperty); set => this.SetValue(CommandParameterProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)this.GetValue(ItemTemplateProperty); set => this.SetValue(ItemTemplateProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)this.GetValue(ItemsSourceProperty); set => this.SetValue(ItemsSourceProperty, value); }

        public RibbonColorSplitButton()
        {
            InitializeComponent();
            // This must follow InitializeComponent, since PopupHost is only created there.
            // Children holds the same collection object, so adding to Children adds to PopupHost.
            this.Children = this.PopupHost.Children;
        }
        static void OrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var b = ((RibbonColorSplitButton)o);
            // Both collections are cleared because each branch refills only one of them.
            // Otherwise, definitions from the previous orientation would remain.
            b.Host.RowDefinitions.Clear();
            b.Host.ColumnDefinitions.Clear();
            switch (b.Orientation)
            {
                case Orientation.Horizontal:

                    b.Host.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    b.Host.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                    break;
                case Orientation.Vertical:
                    b.Host.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    b.Host.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    break;
            }
            // Each element gets a row and a column in both orientations. WPF clamps an
            // out-of-range index to the last definition, or to the one implicit row or column when
            // none exist. Horizontal: rB is in the Star column 0 and ToggleButton in the Auto
            // column 1. Vertical: rB is in row 0 and ToggleButton in the Auto row 1 beneath it.
            Grid.SetColumn(b.rB, 0);
            Grid.SetRow(b.rB, 0);
            Grid.SetColumn(b.ToggleButton, 1);
            Grid.SetRow(b.ToggleButton, 1);
            return;
        }
    }
}
