/*
 * Code-behind for a ribbon button that holds an image source, a header and a command, and lays out
 * Img and tB inside the Host grid. Callers set LargeImageSource or SmallImageSource. Each change
 * callback copies a non-null value into the protected ImageSource and sizes Img to 30 or 16 pixels
 * square. Setting Orientation rebuilds Host's row or column definitions and places Img and tB in
 * them. Header, Command and CommandParameter have no callbacks and only store values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RibbonBar
{
    /// <summary>
    /// Interaction logic for RibbonButton.xaml
    /// </summary>
    public partial class RibbonButton : UserControl
    {
        /// <summary>
        /// Registered without metadata, so it starts as null. Within this class only the two size
        /// callbacks below write it.
        /// </summary>
        protected static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", propertyType: typeof(object), ownerType: typeof(RibbonButton));
        public static readonly DependencyProperty LargeImageSourceProperty = DependencyProperty.Register("LargeImageSource", propertyType: typeof(object), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata(null, LargeImageSourceChanged));
        public static readonly DependencyProperty SmallImageSourceProperty = DependencyProperty.Register("SmallImageSource", propertyType: typeof(object), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata(null, SmallImageSourceChanged));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", propertyType: typeof(string), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Defaults to Vertical, and the callback runs only on an actual change. A button left at
        /// Vertical never runs OrientationChanged and keeps the grid layout set up by
        /// InitializeComponent.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", propertyType: typeof(Orientation), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OrientationChanged)));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", propertyType: typeof(ICommand), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", propertyType: typeof(object), ownerType: typeof(RibbonButton), typeMetadata: new PropertyMetadata((PropertyChangedCallback)null));
        public object ImageSource { get => this.GetValue(ImageSourceProperty); protected set => this.SetValue(ImageSourceProperty, value); }
        public object LargeImageSource { get => this.GetValue(LargeImageSourceProperty); set => this.SetValue(LargeImageSourceProperty, value); }
        public object SmallImageSource { get => this.GetValue(SmallImageSourceProperty); set => this.SetValue(SmallImageSourceProperty, value); }
        public string Header { get => (string)this.GetValue(HeaderProperty); set => this.SetValue(HeaderProperty, value); }
        public Orientation Orientation { get => (Orientation)this.GetValue(OrientationProperty); set => this.SetValue(OrientationProperty, value); }
        public ICommand Command { get => (ICommand)this.GetValue(CommandProperty); set => this.SetValue(CommandProperty, value); }
        public object CommandParameter { get => this.GetValue(CommandParameterProperty); set => this.SetValue(CommandParameterProperty, value); }

        public RibbonButton()
        {
            InitializeComponent();
        }
        static void OrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var b = ((RibbonButton)o);
            // Both collections are cleared because each branch refills only one of them. Without
            // this, definitions from the previous orientation would remain.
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
            // Each element gets both a row and a column whatever the orientation. WPF clamps an
            // index past the last definition to the last one, or to the single implicit row or
            // column when none exist. Horizontal: there are no rows, so Img sits in column 0 and
            // tB in column 1. Vertical: there are no columns, so Img sits in the Star row 0 and tB
            // in the Auto row 1.
            Grid.SetColumn(b.Img, 0);
            Grid.SetRow(b.Img, 0);
            Grid.SetColumn(b.tB, 1);
            Grid.SetRow(b.tB, 1);
            return;
        }
        static void LargeImageSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var b = ((RibbonButton)o);
            // A null value is ignored, so clearing LargeImageSource leaves ImageSource and Img's
            // size as they were.
            if (b.LargeImageSource != null)
            {
                b.ImageSource = b.LargeImageSource;
                b.Img.Width = 30;
                b.Img.Height = 30;

            }
        }
        static void SmallImageSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var b = ((RibbonButton)o);
            if (b.SmallImageSource != null)
            {
                b.ImageSource = b.SmallImageSource;
                // This is 16x16 here versus 30x30 in the large callback. Whichever source was set
                // last decides both the picture and its size.
                b.Img.Width = 16;
                b.Img.Height = 16;
            }
        }
    }
}
