using SQLProcessing.Expressions;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TextTokenizer;
using Expression = SQLProcessing.Expressions.Expression;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// A literal typed by the user. Inside an ArrayBlock its DataContext is an ArrayElement, which
    /// holds the value and says whether it may be removed; on its own it holds its value itself.
    /// </summary>
    public class ValueBlock : BaseBlock
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ValueBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public override bool HasValue
        {
            get { return !string.IsNullOrEmpty(_textBox.Text); }
        }

        private TextBox _textBox;

        public ValueBlock()
        {
            FriendlyName = "Value";
            Foreground = new SolidColorBrush(Colors.SeaGreen);
            _textBox = new TextBox { MinWidth = 40, VerticalAlignment = VerticalAlignment.Center };
            _textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // Only typing tells the editor; values set while loading do not rewrite the SQL text.
            _textBox.TextChanged += (s, e) =>
            {
                if (_textBox.IsKeyboardFocused && Editor != null) Editor.OnUpdated();
            };
            BlockDeleteButton deleteButton = new BlockDeleteButton { VerticalAlignment = VerticalAlignment.Center };
            deleteButton.Click += DeleteButton_Click;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_textBox);
            panel.Children.Add(deleteButton);
            Content = panel;
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is ArrayElement)
                {
                    SetBinding(ValueProperty, new Binding("Value"));
                    SetBinding(IsRemovableProperty, new Binding("IsRemovable"));
                }
            };
        }

        protected override void OnAdd()
        {
        }

        /// <summary>
        /// An array element only asks its ArrayBlock to drop it; a block on its own is replaced.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ArrayElement))
            {
                OnRemove();
                return;
            }
            EditorPanel editor = Editor;
            RaiseEvent(new RoutedEventArgs(RemovedEvent, this));
            if (editor != null) editor.OnUpdated();
        }

        /// <summary>
        /// Numbers, TRUE, FALSE, NULL and text already in quotes are written as typed; other text
        /// is quoted, its quotes escaped with the scanner's escape character: O'Brien gives
        /// 'O\'Brien'.
        /// </summary>
        public override string ToSQL()
        {
            string text = _textBox.Text;
            double number;
            bool boolean;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || bool.TryParse(text, out boolean) || NullExpression.Identifiers.Contains(text.ToUpper()))
                return text;
            if (text.Length > 1 && Scanner.StringLiteralSymbols.Contains(text[0]) && text[text.Length - 1] == text[0])
                return text;
            return "'" + text.Replace("'", Scanner.EscapeChar + "'") + "'";
        }

        /// <summary>
        /// The text a parsed literal is shown with, which ToSQL writes back as the same literal: a
        /// string in single quotes, a number in the culture the parser reads it in.
        /// </summary>
        internal static string GetText(Expression Literal)
        {
            if (Literal is StringLiteral)
                return "'" + ((string)Literal.Value).Replace("'", Scanner.EscapeChar + "'") + "'";
            if (Literal is NumberLiteral && Literal.Value is double)
                return ((double)Literal.Value).ToString(CultureInfo.InvariantCulture);
            return Literal.ToString();
        }
    }
}
