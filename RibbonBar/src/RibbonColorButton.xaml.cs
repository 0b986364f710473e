/*
 * Code-behind for a swatch button that stores a Brush in Color, plus a command and parameter for
 * callers to bind. None of its properties has behaviour in this class: Orientation's callback
 * returns at once, and the rest only hold values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RibbonBar
{
    /// <summary>
    /// Interaction logic for RibbonColorButton.xaml
    /// </summary>
    public partial class RibbonColorButton : UserControl
    {
        /// <summary>
        /// Same name, type and Vertical default as the Orientation property on RibbonButton and
        /// RibbonColorSplitButton, even though changing it here alters nothing.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", propertyType: typeof(Orientation), ownerType: typeof(RibbonColorButton), typeMetadata: new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OrientationChanged)));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", propertyType: typeof(ICommand), ownerType: typeof(RibbonColorButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", propertyType: typeof(object), ownerType: typeof(RibbonColorButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Typed as Brush rather than a colour value, so any brush can be assigned. It defaults to
        /// null.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", propertyType: typeof(System.Windows.Media.Brush), ownerType: typeof(RibbonColorButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public Orientation Orientation { get => (Orientation)this.GetValue(OrientationProperty); set => this.SetValue(OrientationProperty, value); }
        public ICommand Command { get => (ICommand)this.GetValue(CommandProperty); set => this.SetValue(CommandProperty, value); }
        public object CommandParameter { get => this.GetValue(CommandParameterProperty); set => this.SetValue(CommandParameterProperty, value); }
        /// <summary>
        /// The cast in the setter changes nothing, since value is already a Brush.
        /// </summary>
        public System.Windows.Media.Brush Color { get => (System.Windows.Media.Brush)this.GetValue(ColorProperty); set => this.SetValue(ColorProperty, (System.Windows.Media.Brush)value); }

        public RibbonColorButton()
        {
            InitializeComponent();
        }
        static void OrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // The swatch is a single element, so either orientation has the same layout.
            return;
        }

    }
}
