/*
 * A window base class that draws its own chrome through WindowChrome. The glass frame is set to
 * zero and the corners are square. The four system caption commands are bound to minimize,
 * maximize, restore and close this window. The chrome's resize border thickness is bound to
 * WindowState through a converter chain, and that binding is set up in a callback handed to
 * ExecuteOnLoad. The registered properties carry border, glow, title bar and account settings for
 * the default style. The static constructor makes WPF look up a theme style keyed by this type.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Controls;
using System.Windows.Media;
using CommonWPF.Converters;
using System.Windows.Data;
using CommonWPF.Extensions;
using System.Windows.Input;

namespace CommonWPF.Views.Windows
{
    public class ChromeWindow : Window
    {
        /// <summary>
        /// The default brush is built once, from the system highlight color, when the type is
        /// initialized. That one instance is the default for every window.
        /// </summary>
        public static readonly DependencyProperty ChromeBorderBrushProperty = DependencyProperty.Register("ChromeBorderBrush", typeof(SolidColorBrush), typeof(ChromeWindow), new PropertyMetadata(new SolidColorBrush(SystemColors.HighlightColor)));
        public static readonly DependencyProperty ChromeBorderThicknessProperty = DependencyProperty.Register("ChromeBorderThickness", typeof(int), typeof(ChromeWindow), new PropertyMetadata(1));
        public static readonly DependencyProperty ChromeGlowRadiusProperty = DependencyProperty.Register("ChromeGlowRadius", typeof(int), typeof(ChromeWindow), new PropertyMetadata(0));
        public static readonly DependencyProperty ChromeGlowColorProperty = DependencyProperty.Register("ChromeGlowColor", typeof(Color), typeof(ChromeWindow), new PropertyMetadata(Colors.Black));
        public static readonly DependencyProperty TitleBarStyleProperty = DependencyProperty.Register("TitleBarStyle", typeof(Style), typeof(ChromeWindow), new PropertyMetadata(null));
        /// <summary>
        /// This is registered under the name "SignIn" to match the CLR property, so XAML and
        /// bindings use SignIn even though the field is named SignedInProperty.
        /// </summary>
        public static readonly DependencyProperty SignedInProperty = DependencyProperty.Register("SignIn", typeof(string), typeof(ChromeWindow), new PropertyMetadata("Sign In"));
        /// <summary>
        /// No metadata is given, so the default is null.
        /// </summary>
        public static readonly DependencyProperty AccountCommandProperty = DependencyProperty.Register("AccountCommand", typeof(ICommand), typeof(ChromeWindow));
        /// <summary>
        /// This is Collapsed unless a value is set.
        /// </summary>
        public static readonly DependencyProperty AccountVisibilityProperty = DependencyProperty.Register("AccountVisibility", typeof(Visibility), typeof(ChromeWindow), new PropertyMetadata(Visibility.Collapsed));
        public SolidColorBrush ChromeBorderBrush
        {
            get { return (SolidColorBrush)GetValue(ChromeBorderBrushProperty); }
            set { SetValue(ChromeBorderBrushProperty, value); }
        }

        public int ChromeBorderThickness
        {
            get { return (int)GetValue(ChromeBorderThicknessProperty); }
            set { SetValue(ChromeBorderThicknessProperty, value); }
        }

        public int ChromeGlowRadius
        {
            get { return (int)GetValue(ChromeGlowRadiusProperty); }
            set { SetValue(ChromeGlowRadiusProperty, value); }
        }

        public Color ChromeGlowColor
        {
            get { return (Color)GetValue(ChromeGlowColorProperty); }
            set { SetValue(ChromeGlowColorProperty, value); }
        }

        public Style TitleBarStyle
        {
            get { return (Style)GetValue(TitleBarStyleProperty); }
            set { SetValue(TitleBarStyleProperty, value); }
        }

        public string SignIn
        {
            get { return (string)GetValue(SignedInProperty); }
            set { SetValue(SignedInProperty, value); }
        }

        public ICommand AccountCommand
        {
            get { return (ICommand)GetValue(AccountCommandProperty); }
            set { SetValue(AccountCommandProperty, value); }
        }

        public Visibility AccountVisibility
        {
            get { return (Visibility)GetValue(AccountVisibilityProperty); }
            set { SetValue(AccountVisibilityProperty, value); }
        }

        /// <summary>
        /// This keeps the chrome instance so that the load-time binding can target its
        /// ResizeBorderThicknessProperty.
        /// </summary>
        protected WindowChrome Chrome
        {
            get;
            private set;
        }

        public ChromeWindow()
        {
            this.Chrome = new WindowChrome();

            // A zero glass frame thickness means the chrome adds no frame of its own around the
            // client area.
            this.Chrome.GlassFrameThickness = new Thickness(0);
            this.Chrome.CornerRadius = new CornerRadius(0);
            
            WindowChrome.SetWindowChrome(this, this.Chrome);

            // The caption buttons of the default style send these commands.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(this)));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow(this)));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow(this)));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow(this)));

            // The WindowState binding is built inside this callback rather than directly in the
            // constructor.
            this.ExecuteOnLoad(() => 
            {
                Binding B = new Binding("WindowState");

                B.Source = this;

                ConverterChain CC = new ConverterChain();

                // The chain first compares WindowState with Maximized, then passes that result to
                // BoolConverter<int>(0, 10). The int it produces becomes the resize border
                // thickness.
                CC.Add(new Comparison() { Mode = ComparisonOperation.Equals, Value = WindowState.Maximized });
                CC.Add(new BoolConverter<int>(0, 10));

                B.Converter = CC;

                // The binding is placed on the WindowChrome object, not on the window, so each
                // WindowState change updates the resize border.
                BindingOperations.SetBinding(this.Chrome, WindowChrome.ResizeBorderThicknessProperty, B);
            });
        }

        static ChromeWindow()
        {
            // Without this override, the plain Window style would apply, and the template that
            // uses the chrome properties would not be found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeWindow), new FrameworkPropertyMetadata(typeof(ChromeWindow)));
        }
    }
}
