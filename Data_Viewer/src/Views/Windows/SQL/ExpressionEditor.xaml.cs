/*
 * Shows one expression in two views, a visual editor panel and a SQL text box, and switches
 * between them from a separate radio panel. Assigning RadioPanel hooks the Checked event of each
 * toggle button it holds. Checking the first button shows the visual panel and collapses the text
 * box; any other button does the reverse. Each view's visibility change then resizes its own grid
 * row, so the shown view takes the spare height and the hidden one shrinks to nothing.
 */
using CommonWPF.Extensions;
using SQLEditor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TextTokenizer;

namespace Data_Viewer.Views.Windows.SQL
{
    /// <summary>
    /// Interaction logic for ExpressionEditor.xaml
    /// </summary>
    public partial class ExpressionEditor : UserControl
    {
        /// <summary>
        /// Smallest height, in device-independent units, that the grid row of a shown view may
        /// take.
        /// </summary>
        private const int MIN_PANEL_HEIGHT = 80;

        #region Dependency Properties

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ExpressionEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty HighlightTokenActionProperty = DependencyProperty.Register(nameof(HighlightTokenAction), typeof(Action<Token, System.Windows.Media.FormattedText>), typeof(ExpressionEditor), new PropertyMetadata(null));
        /// <summary>
        /// Registered with a literal name rather than nameof, so that string must match any binding
        /// that targets it.
        /// </summary>
        public static readonly DependencyProperty BlockOptionImageGetterProperty = DependencyProperty.Register("BlockOptionImageGetter", typeof(Func<BlockOption, object>), typeof(ExpressionEditor), new PropertyMetadata(null));

        /// <summary>
        /// The change callback wires the buttons of each newly assigned panel.
        /// </summary>
        public static readonly DependencyProperty RadioPanelProperty = DependencyProperty.Register(nameof(RadioPanel), typeof(CommonWPF.Views.RadioPanel), typeof(ExpressionEditor), new PropertyMetadata(null, RadioPanelChanged));
        public static readonly DependencyProperty EditorPanelProperty = DependencyProperty.Register(nameof(EditorPanel), typeof(EditorPanel), typeof(ExpressionEditor), new PropertyMetadata(null));

        #endregion

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Action<Token, FormattedText> HighlightTokenAction
        {
            get { return (Action<Token, FormattedText>)GetValue(HighlightTokenActionProperty); }
            set { SetValue(HighlightTokenActionProperty, value); }
        }

        public CommonWPF.Views.RadioPanel RadioPanel
        {
            get { return (CommonWPF.Views.RadioPanel)GetValue(RadioPanelProperty); }
            set { SetValue(RadioPanelProperty, value); }
        }

        public EditorPanel EditorPanel
        {
            get { return (EditorPanel)GetValue(EditorPanelProperty); }
            set { SetValue(EditorPanelProperty, value); }
        }

        /// <summary>
        /// Searches PanelContent for an EditorPanel on every read, and is null while PanelContent
        /// is null.
        /// </summary>
        public EditorPanel UIPanel => PanelContent?.FindChild<EditorPanel>();

        #endregion

        #region Constructors

        public ExpressionEditor()
        {
            InitializeComponent();
            // Row sizing follows the views' visibility, so it stays right however the visibility
            // is changed, not only through the radio buttons.
            PanelContent.IsVisibleChanged += PanelContent_IsVisibleChanged;
            SQLSyntaxTB.IsVisibleChanged += SQLSyntaxTB_IsVisibleChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The panel's first button shows the visual editor, the second the SQL text.
        /// </summary>
        private static void RadioPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered on ExpressionEditor only.
            ExpressionEditor editor = (ExpressionEditor)d;
            if (e.NewValue is CommonWPF.Views.RadioPanel panel)
            {
                // Only ToggleButton children are wired, and only those present when the panel is
                // assigned; buttons added later do nothing.
                foreach (ToggleButton button in panel.Children.OfType<ToggleButton>())
                    button.Checked += editor.RadioButton_Checked;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The index is taken among all of the panel's children, not only the toggle buttons,
            // and only index 0 selects the visual panel.
            bool visual = RadioPanel.Children.IndexOf((UIElement)sender) == 0;
            PanelContent.Visibility = visual ? Visibility.Visible : Visibility.Collapsed;
            SQLSyntaxTB.Visibility = visual ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SQLSyntaxTB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Row 2 holds the text box. Star sizing with a minimum lets it share the free height;
            // Auto with no minimum lets the row shrink to zero while the box is hidden.
            if (SQLSyntaxTB.Visibility == Visibility.Visible)
            {
                Grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                Grid.RowDefinitions[2].MinHeight = MIN_PANEL_HEIGHT;
            }
            else
            {
                Grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
                Grid.RowDefinitions[2].MinHeight = 0;
            }
        }

        private void PanelContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same rule as for row 2, applied to row 0, which holds the visual panel.
            if (PanelContent.Visibility == Visibility.Visible)
            {
                Grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                Grid.RowDefinitions[0].MinHeight = MIN_PANEL_HEIGHT;
            }
            else
            {
                Grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                Grid.RowDefinitions[0].MinHeight = 0;
            }
        }

        #endregion
    }
}
