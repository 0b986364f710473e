/*
 * A status bar control whose XAML layout binds to three dependency properties: a Color that starts
 * transparent, and a main text and a side text that both start null. The constructor only loads
 * the layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Data_Viewer.Views
{
    public partial class StatusBar : UserControl
    {

        /// <summary>
        /// These values live in the dependency property system through GetValue and SetValue, so
        /// bindings, styles and animations can set them; the CLR wrappers below add no logic of
        /// their own.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(StatusBar), new PropertyMetadata(Colors.Transparent));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(StatusBar), new PropertyMetadata(null));
        public static readonly DependencyProperty SideTextProperty = DependencyProperty.Register("SideText", typeof(string), typeof(StatusBar), new PropertyMetadata(null));
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string SideText
        {
            get { return (string)GetValue(SideTextProperty); }
            set { SetValue(SideTextProperty, value); }
        }
        public StatusBar()
        {
            InitializeComponent();
        }
    }
}
