/*
 * A content control with no logic of its own. Its look comes from a default style keyed by its
 * type, which the static constructor sets up. It registers the values that style can bind to:
 * border thickness 1, a white content background, glow radius 25, an orange glow border brush and
 * glow color, and a Disabled flag that is false by default. The instance constructor is empty, so
 * every value comes from these defaults, from markup or from bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonWPF.Views.Windows
{
    public class WindowGlow : ContentControl
    {
        public static readonly DependencyProperty GlowBorderThicknessProperty = DependencyProperty.Register("GlowBorderThickness", typeof(int), typeof(WindowGlow), new PropertyMetadata(1));
        /// <summary>
        /// The default white brush is created once in the metadata, so every instance shares the
        /// same brush object as its default value.
        /// </summary>
        public static readonly DependencyProperty ContentBackgroundProperty = DependencyProperty.Register("ContentBackground", typeof(SolidColorBrush), typeof(WindowGlow), new PropertyMetadata(new SolidColorBrush(Colors.White)));
        public static readonly DependencyProperty GlowRadiusProperty = DependencyProperty.Register("GlowRadius", typeof(int), typeof(WindowGlow), new PropertyMetadata(25));
        /// <summary>
        /// The orange default brush is also one shared instance across all controls.
        /// </summary>
        public static readonly DependencyProperty GlowBorderBrushProperty = DependencyProperty.Register("GlowBorderBrush", typeof(SolidColorBrush), typeof(WindowGlow), new PropertyMetadata(new SolidColorBrush(Colors.Orange)));
        public static readonly DependencyProperty GlowColorProperty = DependencyProperty.Register("GlowColor", typeof(Color), typeof(WindowGlow), new PropertyMetadata(Colors.Orange));
        public static readonly DependencyProperty DisabledProperty = DependencyProperty.Register("Disabled", typeof(bool), typeof(WindowGlow), new PropertyMetadata(false));
        
        public int GlowBorderThickness
        {
            get { return (int)GetValue(GlowBorderThicknessProperty); }
            set { SetValue(GlowBorderThicknessProperty, value); }
        }

        public SolidColorBrush ContentBackground
        {
            get { return (SolidColorBrush)GetValue(ContentBackgroundProperty); }
            set { SetValue(ContentBackgroundProperty, value); }
        }

        public int GlowRadius
        {
            get { return (int)GetValue(GlowRadiusProperty); }
            set { SetValue(GlowRadiusProperty, value); }
        }

        public SolidColorBrush GlowBorderBrush
        {
            get { return (SolidColorBrush)GetValue(GlowBorderBrushProperty); }
            set { SetValue(GlowBorderBrushProperty, value); }
        }

        public Color GlowColor
        {
            get { return (Color)GetValue(GlowColorProperty); }
            set { SetValue(GlowColorProperty, value); }
        }

        public bool Disabled
        {
            get { return (bool)GetValue(DisabledProperty); }
            set { SetValue(DisabledProperty, value); }
        }

        public WindowGlow()
        {
        }

        static WindowGlow()
        {
            // This tells WPF to look up the theme style keyed by WindowGlow, not the
            // ContentControl style. Without it, none of the glow properties would reach a
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowGlow), new FrameworkPropertyMetadata(typeof(WindowGlow)));
        }
    }
}
