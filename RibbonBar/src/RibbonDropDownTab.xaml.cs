/*
 * A tab header that, on mouse-button release, swallows the event and asks the enclosing Ribbon to
 * drop this tab down. Two brush dependency properties, for hover and pressed states, let templates
 * or styles bind their colours, each falling back to a fixed default brush.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace RibbonBar
{
    /// <summary>
    /// Interaction logic for RibbonDropDownTab.xaml
    /// </summary>
    public partial class RibbonDropDownTab : TabItem
    {
        public SolidColorBrush HoverBackground
        {
            get { return (SolidColorBrush)GetValue(HoverBackgroundColorProperty); }
            set { SetValue(HoverBackgroundColorProperty, value); }
        }

        public SolidColorBrush PressedColor
        {
            get { return (SolidColorBrush)GetValue(PressedColorProperty); }
            set { SetValue(PressedColorProperty, value); }
        }


        /// <summary>
        /// The default brush is built once in the metadata, so every tab without its own value
        /// shares that single instance.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundColorProperty =
            DependencyProperty.Register("HoverBackground", typeof(SolidColorBrush), typeof(RibbonDropDownTab), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3770C4"))));


        public static readonly DependencyProperty PressedColorProperty =
            DependencyProperty.Register("PressedColor", typeof(SolidColorBrush), typeof(RibbonDropDownTab), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1C97EA"))));


        public RibbonDropDownTab()
        {
            InitializeComponent();

            PreviewMouseUp += RibbonDropDownTab_PreviewMouseUp;
        }

        void RibbonDropDownTab_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling preview event handled keeps the bubbling MouseUp from
            // reaching ordinary handlers for the same release.
            e.Handled = true;
            this.FindParent<Ribbon>().DropDownTab(this);
        }
    }
}
