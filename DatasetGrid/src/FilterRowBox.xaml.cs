using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DatasetGrid
{
    /// <summary>
    /// A column's box in the filter row: Enter sets the text as the variable's contents filter,
    /// and while the box has the focus a suggestions popup lists the values that pass the text.
    /// </summary>
    public partial class FilterRowBox : UserControl
    {
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(nameof(Column), typeof(Column), typeof(FilterRowBox));

        private RowFilterSuggestionsPopup _suggestions;

        public Column Column
        {
            get { return (Column)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public TextBox TextBox
        {
            get { return box; }
        }

        public FilterRowBox()
        {
            InitializeComponent();
        }

        private void Box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// The popup detaches itself when the box loses the focus, so it is attached again on
        /// every focus.
        /// </summary>
        private void Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_suggestions == null)
            {
                _suggestions = new RowFilterSuggestionsPopup();
            }

            if (_suggestions.RowBox != this)
            {
                _suggestions.RowBox = this;
            }
        }
    }
}
