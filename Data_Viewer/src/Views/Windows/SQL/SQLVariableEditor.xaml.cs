/*
 * Dialog for writing or building an SQL expression for a named variable over a single dataset,
 * producing a Common.SQL.SQLVariable. The constructors set the name and the dataset, and when
 * editing they also set the existing expression's text and UI panel state. Done scans and parses
 * the text, then builds and validates the variable; at the first problem it sets Error and keeps
 * the window open. Callers use Show with a callback that receives Variable on close, which is null
 * after Cancel.
 */
using Common;
using CommonWPF.Extensions;
using CommonWPF.Views.Windows;
using DataModel.Data.DataFiles.Datasets;
using SQLProcessing;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views.Windows.SQL {
    public partial class SQLVariableEditor : SQLEditorWindow {
        public static readonly DependencyProperty VariableNameProperty = DependencyProperty.Register(
           "VariableName", typeof(string), typeof(SQLVariableEditor), new PropertyMetadata(null)
        );
        public string VariableName {
            get {
                return (string)GetValue(VariableNameProperty);
            }
            set {
                SetValue(VariableNameProperty, value);
            }
        }
        public Common.SQL.SQLVariable Variable {
            get;
            protected set;
        }

        /// <summary>
        /// Starts with no datasets. Once the editor loads, a line is added to its UI panel and the
        /// radio button whose index is stored in settings is checked, which restores the last
        /// visible panel.
        /// </summary>
        public SQLVariableEditor() {
            InitializeComponent();

            Datasets = new Dataset[0];

            Editor.ExecuteOnLoad(() => {
                Editor.UIPanel.AddLine();
                InitializeUIPanel(Editor.UIPanel);

                ((CommonWPF.Views.Buttons.RadioButton)RadioPanel.Children[Properties.Settings.Default.SQLEditorVisiblePanel]).IsChecked = true;
            });
        }
        protected override void OnClose() {
            base.OnClose();

            // Saves the index of the checked radio button for the next editor. At least one button
            // must be checked here, because First throws otherwise.
            Properties.Settings.Default.SQLEditorVisiblePanel = RadioPanel.Children.IndexOf(RadioPanel.Children.Cast<CommonWPF.Views.Buttons.RadioButton>().First(rb => rb.IsChecked.Value));
            Properties.Settings.Default.Save();
        }
        public SQLVariableEditor(string DefaultName, params Dataset[] Datasets) : this() {
            VariableName = DefaultName;
            this.Datasets = Datasets;

            // Invoking at Loaded priority lets pending higher-priority dispatcher work run before
            // the name text is selected.
            Dispatcher.Invoke(() => { VarNameTB.SelectAll(); }, System.Windows.Threading.DispatcherPriority.Loaded);
        }
        /// <summary>
        /// Editing an existing variable: its name and its single dataset are copied in. For a
        /// SelectQuery only its expression list is shown as text, split across lines at commas. The
        /// UI panel loads the full expression once it is visible.
        /// </summary>
        public SQLVariableEditor(Common.SQL.SQLVariable Edit) : this() {
            VariableName = Edit.Name;
            Datasets = new[] { Edit.Dataset };

            if(Edit.Expression != null) {
                Editor.SQLSyntaxTB.ExecuteOnVisible(() => {
                    if (Edit.Expression is SQLProcessing.Expressions.Queries.SelectQuery) {
                        SQLProcessing.Expressions.Queries.SelectQuery sq = (SQLProcessing.Expressions.Queries.SelectQuery)Edit.Expression;
                        Text = sq.Expressions.ToString();
                    } else {
                        Text = Edit.Expression.ToString();
                    }
                    FitTextInLines(",");
                });
            }

            Editor.ExecuteOnLoad(() => {
                Editor.UIPanel.ExecuteOnVisible(() => {
                    Editor.UIPanel.Load(Edit.Expression);
                });
            });
        }

        public void Show(Action<Common.SQL.SQLVariable> Action) {
            base.Show();

            // The Closed handler fires on any way of closing and passes Variable as it stands at
            // that moment.
            Closed += (sender, e) => Action.Invoke(Variable);
        }

        private void Done(object sender, RoutedEventArgs e) {
            // Whitespace-only text counts as empty.
            if (String.IsNullOrWhiteSpace(Text)) {
                Error = "An expression is required";
                return;
            }
            //Verify expression is valid SQL by simply parsing it. To create a variable, the expression needs to be valid, but
            //also semanticly correct: a variable cannot have multiple columns if it's not a join expression, and must
            //not contain a float as its name. This validation happens in the SQLVariable class
            SQLProcessing.Parsing.Parser parser;
            SQLProcessing.Expressions.Expression exp;

            try {
                TextTokenizer.Scanner scanner = new TextTokenizer.Scanner();
                scanner.Errors = new System.Collections.Generic.List<TextTokenizer.ScannerException>();
                TextTokenizer.Token[] tokens = scanner.Scan(Text);

                // Only the first scanner error is shown, and parsing is not attempted while any
                // scanner error exists.
                if (scanner.Errors.Count > 0) {
                    Error = scanner.Errors.ElementAt(0).Message;
                    return;
                }

                parser = new Common.SQL.ExtendedParser(Datasets.Select(d => d.ToSQLTable()).ToArray(), tokens);
                exp = parser.ParseExpression(false);

                // If parsing stopped before the last token, the first unconsumed token is reported
                // as unexpected trailing text.
                if (parser.Index != tokens.Length) {
                    parser.Errors.Add(new SQLProcessing.Parsing.ParserError(String.Format("Expected EOF, found '{0}'", tokens[parser.Index].Text), tokens[parser.Index]));
                }

                if (parser.Errors.Count > 0) {
                    Error = parser.Errors[0].Message;
                    return;
                }

                Error = null;
            } catch (SQLProcessing.Exceptions.ParserException ex) {
                Error = ex.Message;
                return;
            }

            //If the expression is valid, it also needs to be a valid variable
            try {
                // Datasets[0] is the only dataset, since OnDatasetsPropertyChanged throws for more
                // than one. Parser errors were empty after parsing, so any entry found below was
                // added by Validate.
                Variable = new Common.SQL.SQLVariable(VariableName, exp, Datasets[0]);
                Variable.Query.Validate(parser);

                if (parser.Errors.Count > 0) {
                    Error = parser.Errors[0].Message;
                    Variable = null;
                    return;
                }
            } catch (Exception ex) {
                Error = ex.Message;
                Variable = null;
                return;
            }

            exp = Variable.Expression; //Replace var reference with actual expression

            Close();
        }
        private void Cancel(object sender, RoutedEventArgs e) {
            Variable = null;
            Close();
        }
        /// <summary>
        /// Zero datasets leaves the panel untouched, and more than one throws. With exactly one,
        /// the panel's table is replaced after load, and the syntax box is redrawn once it is
        /// visible.
        /// </summary>
        protected override void OnDatasetsPropertyChanged() {
            base.OnDatasetsPropertyChanged();
            if (Datasets.Length == 0) {
                return;
            } else if (Datasets.Length > 1) {
                throw new ArgumentException("Cannot create filter accross multiple datasets");
            }

            Editor.ExecuteOnLoad(() => {
                Editor.UIPanel.Table = Datasets[0].ToSQLTable();

                Editor.SQLSyntaxTB.ExecuteOnVisible(() => {
                    Editor.SQLSyntaxTB.InvalidateVisual();
                });
            });
        }
    }
}
