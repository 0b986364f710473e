/*
 * Base window for SQL editing that holds the query text, an error message and the datasets to
 * query. It supplies two callbacks to its editors: one colours tokens and one gives images for
 * variable blocks. The constructor points both callbacks at this class's own methods and routes
 * the Closed event to OnClose, while setting Datasets calls OnDatasetsPropertyChanged; subclasses
 * override these hooks. InitializeUIPanel links a visual editor panel back to Text, so each panel
 * update rewrites the SQL. FitTextInLines reflows Text by putting line breaks in front of
 * separators.
 */
using Common;
using Common.SQL;
using Common.SQL.Functions;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using SQLEditor;
using SQLEditor.Blocks;
using SQLProcessing;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using SQLProcessing.Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TextTokenizer;

namespace Data_Viewer.Views.Windows.SQL
{
    public abstract class SQLEditorWindow : CommonWPF.Views.Windows.ChromeWindow
    {
        /// <summary>
        /// Words coloured as keywords by Highlight. Lookups use the upper-cased token, so entries
        /// must be upper case.
        /// </summary>
        private static HashSet<string> _keywords = new HashSet<string>()
            {
                "SELECT",
                "FROM",
                "WHERE",
                "NOT",
                "IN",
                "LIKE",
                "AND",
                "OR",
                "GE",
                "NE",
                "GT",
                "LE",
                "LT",
                "EQ"
            };

        /// <summary>
        /// Function names coloured by Highlight, checked only when a word is not a keyword.
        /// </summary>
        private static HashSet<string> _functions = new HashSet<string>()
            {
                "LOG",
                "ROUND",
                "SIN",
                "MAX",
                "MIN",
                "MEAN",
                "FORMAT",
                "GETFORMAT"
            };

        /// <summary>
        /// Literal constants, checked last, after keywords and functions.
        /// </summary>
        private static HashSet<string> _constants = new HashSet<string>()
            {
                "NULL",
                "TRUE",
                "FALSE"
            };

        #region Dependency Properties

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SQLEditorWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register(nameof(Error), typeof(string), typeof(SQLEditorWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty HighlightTokenActionProperty = DependencyProperty.Register(nameof(HighlightTokenAction), typeof(Action<Token, FormattedText>), typeof(SQLEditorWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty BlockOptionImageGetterProperty = DependencyProperty.Register(nameof(BlockOptionImageGetter), typeof(Func<BlockOption, object>), typeof(SQLEditorWindow), new PropertyMetadata(null));

        #endregion

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        public Action<Token, FormattedText> HighlightTokenAction
        {
            get { return (Action<Token, FormattedText>)GetValue(HighlightTokenActionProperty); }
            set { SetValue(HighlightTokenActionProperty, value); }
        }

        public Func<BlockOption, object> BlockOptionImageGetter
        {
            get { return (Func<BlockOption, object>)GetValue(BlockOptionImageGetterProperty); }
            set { SetValue(BlockOptionImageGetterProperty, value); }
        }

        /// <summary>
        /// Plain field, not a dependency property. Only assigning a new array through Datasets
        /// reaches the change hook; changing an element of the array does not.
        /// </summary>
        private Dataset[] _datasets;
        public Dataset[] Datasets
        {
            get { return _datasets; }
            set
            {
                _datasets = value;
                OnDatasetsPropertyChanged();
            }
        }

        #endregion

        #region Constructors

        public SQLEditorWindow()
        {
            // Set here, before any subclass links a panel, because InitializeUIPanel copies the
            // getter's current value into the panel.
            BlockOptionImageGetter = GetBlockOptionImage;
            HighlightTokenAction = Highlight;
            // Owned by the application's main window, so it stays above that window and closes
            // with it.
            Owner = Application.Current.MainWindow;
            Closed += (s, e) => OnClose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fit the text in lines by splitting it at a certain keyword
        /// </summary>
        public void FitTextInLines(string Separator = ",")
        {
            // Works on a copy of Text and writes it back once at the end. A null Text comes back
            // as an empty string.
            StringBuilder builder = new StringBuilder(Text);
            int index = 0;
            int count = 0;

            while (true)
            {
                // Searches the current builder contents from index and ignores case. index always
                // points just past the last separator or inserted break.
                int foundIndex = builder.ToString().IndexOf(Separator, index, StringComparison.OrdinalIgnoreCase);
                if (foundIndex == -1) break;
                // count adds the characters between the end of the previous separator and this
                // one; the separators' own lengths are not counted.
                count += foundIndex - index;
                index = foundIndex;
                // A newline goes in front of the separator once more than 50 characters have built
                // up since the last break. With separators at 30 and 60, count becomes 30 and then
                // 59, so the break is inserted at 60.
                if (count > 50)
                {
                    builder.Insert(index, Environment.NewLine);
                    // The insert pushed the separator right, so index moves onto it again.
                    index += Environment.NewLine.Length;
                    count = 0;
                }

                index += Separator.Length;
            }
            Text = builder.ToString();
        }

        public static void Highlight(Token Token, FormattedText Text)
        {
            // Token types other than String, Word and Number keep the default colour.
            switch (Token.Type)
            {
                case TokenType.String:
                    // Colours the token's range in the formatted text, starting at its absolute
                    // position.
                    Text.SetForegroundBrush(new SolidColorBrush(Color.FromRgb(214, 136, 82)), Token.AbsolutePosition, Token.Text.Length);
                    break;
                case TokenType.Word:
                    // Upper-casing makes the set lookups case-insensitive: "select" and "Select"
                    // both match SELECT. A word found in none of the sets keeps the default
                    // colour.
                    string word = Token.Text.ToUpper();
                    if (_keywords.Contains(word))
                        Text.SetForegroundBrush(new SolidColorBrush(Color.FromRgb(57, 135, 214)), Token.AbsolutePosition, Token.Text.Length);
                    else if (_functions.Contains(word))
                        Text.SetForegroundBrush(Brushes.BlueViolet, Token.AbsolutePosition, Token.Text.Length);
                    else if (_constants.Contains(word))
                        Text.SetForegroundBrush(Brushes.Teal, Token.AbsolutePosition, Token.Text.Length);
                    break;
                case TokenType.Number:
                    Text.SetForegroundBrush(new SolidColorBrush(Color.FromRgb(181, 206, 123)), Token.AbsolutePosition, Token.Text.Length);
                    break;
            }
        }

        /// <summary>
        /// Hook run after every assignment to Datasets; the base does nothing.
        /// </summary>
        protected virtual void OnDatasetsPropertyChanged() { }

        protected virtual object GetBlockOptionImage(BlockOption Option)
        {
            // Only variable blocks get an image. A block with no column, or whose column tag is
            // not a Variable, yields null like any other block.
            if (Option.Block is VariableBlock block)
            {
                if (block.DataColumn == null) return null;
                if (!(block.DataColumn.Tag is Variable variable)) return null;
                return DynamicImages.GetImage(variable);
            }
            return null;
        }

        protected void InitializeUIPanel(EditorPanel Panel)
        {
            // Each panel update overwrites Text with the panel's SQL, so edits in the visual panel
            // replace text typed in the SQL view.
            Panel.Update += (e) => Text = Panel.ToSQL();
            // Copies the getter's current value; a later change to BlockOptionImageGetter does not
            // reach this panel.
            Panel.BlockOptionImageGetter = BlockOptionImageGetter;
            // Appends function info for Format and GetFormat to the functions the panel already
            // offers.
            Panel.Functions = Panel.Functions.Concat(FunctionInfo.CreateAll(new Format(), new GetFormat()));
        }

        /// <summary>
        /// Hook run after the window has closed; the base does nothing.
        /// </summary>
        protected virtual void OnClose() { }

        #endregion
    }
}
