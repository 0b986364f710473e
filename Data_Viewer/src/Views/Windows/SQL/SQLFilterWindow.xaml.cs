/*
 * Dialog for writing a filter over a single dataset, either as conditions in the visual panel or
 * as SQL text, which checks the filter before closing. Setting Datasets gives the visual panel the
 * dataset's table and a starting condition line once the editor is loaded and visible. A filter
 * passed to the constructor is loaded into that panel instead. Done parses the text, wraps partial
 * queries into a select over the dataset and trial-runs the condition, leaving the window open
 * with Error set on any failure. OnClose saves which editor view was last shown.
 */
using Common;
using Common.SQL;
using CommonWPF.Extensions;
using Data_Viewer.Properties;
using DataModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using SQLEditor;
using SQLEditor.Blocks;
using SQLProcessing;
using SQLProcessing.Clauses;
using SQLProcessing.Expressions;
using Expression = SQLProcessing.Expressions.Expression;
using SQLProcessing.Expressions.DataSources;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using SQLProcessing.Statements;
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace Data_Viewer.Views.Windows.SQL
{
    /// <summary>
    /// Interaction logic for SQLFilterWindow.xaml
    /// </summary>
    public partial class SQLFilterWindow : SQLEditorWindow
    {
        #region Properties

        public bool EmptySubmission { get; protected set; }
        public bool Canceled { get; protected set; }
        /// <summary>
        /// Statement is set only when OnlyBoolExpressions is false. Expression holds the parsed
        /// condition in either mode and is null for a select with no WHERE.
        /// </summary>
        public Statement Statement { get; protected set; }
        public Expression Expression { get; protected set; }
        public bool OnlyBoolExpressions { get; set; }
        public Variable InitialVariable { get; set; }
        /// <summary>
        /// Check if Filter could be loaded into the UIPanel (happens when it is passed in the constructor)
        /// </summary>
        private bool _UIPanelLoaded = false;
        /// <summary>
        /// Lets only the first dataset assignment with empty text add a condition for
        /// InitialVariable; later ones add a blank line.
        /// </summary>
        private bool _firstTime = true;

        #endregion

        #region Contructors

        public SQLFilterWindow()
        {
            InitializeComponent();
            
            OnlyBoolExpressions = true;
            EmptySubmission = false;
            // Starts as canceled, so closing the window in any way other than a successful Done
            // reports a cancel.
            Canceled = true;

            // Deferred until the editor is loaded and its panel exists. The saved setting picks
            // which view's radio button starts checked, with 0 being the visual panel.
            Editor.ExecuteOnLoad(() =>
            {
                InitializeUIPanel(Editor.UIPanel);

                (RadioPanel.Children[Settings.Default.SQLEditorVisiblePanel] as CommonWPF.Views.Buttons.RadioButton).IsChecked = true;
            });
        }

        protected override void OnClose()
        {
            base.OnClose();
            
            // Stores the index of the checked radio button, the same index the constructor
            // restores.
            Settings.Default.SQLEditorVisiblePanel = RadioPanel.Children.IndexOf(RadioPanel.Children.Cast<CommonWPF.Views.Buttons.RadioButton>().First(rb => rb.IsChecked.Value));
            Settings.Default.Save();
        }

        public SQLFilterWindow(SQLFilter Filter) : this()
        {
            // A null filter gives the same window as the parameterless constructor.
            if (Filter == null) return;

            Text = Filter.Expression.ToString();
            // Breaks long expression text into lines at commas.
            FitTextInLines();

            // The panel is filled only once the editor is loaded and the panel is visible, which
            // can be after this constructor returns.
            Editor.ExecuteOnLoad(() =>
            {
                Editor.UIPanel.ExecuteOnVisible(() =>
                {
                    Editor.UIPanel.Load(Filter.Expression);
                });
            });
            
            // Set at once, before the deferred load runs, so the deferred work of the dataset hook
            // sees it and adds no default line over the loaded filter.
            _UIPanelLoaded = true;
        }
        #endregion

        #region Methods

        private void Done(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Keyboard.ClearFocus();

            // Blank text is accepted as an empty filter rather than a cancel, and it is not
            // parsed.
            if (string.IsNullOrWhiteSpace(Text))
            {
                Canceled = false;
                EmptySubmission = true;
                Close();
            }
            else
            {
                // The parser context is built from each dataset's SQL table.
                SQLHelper helper = new SQLHelper(Datasets.Select(d => d.ToSQLTable()).ToArray());

                if (OnlyBoolExpressions)
                {
                    Expression = helper.ParseExpression(Text, true);

                    Type type = Expression.GetResultType();
                    // A null result type is let through; only a known non-boolean type is
                    // rejected, which keeps the window open.
                    if (type != null && type != typeof(bool))
                    {
                        Error = "Only boolean expressions are allowed";
                        return;
                    }
                }
                else
                {
                    // "where" is the only, or also the first keyword, but it has no from statement, assume table name
                    // That the string will begin with "where" will not be checked, It could give errors or not, depending on the nature of the query
                    string text = Text.ToUpper();
                    // These are plain substring tests: a keyword anywhere in the text counts, even
                    // inside a longer word or a string literal.
                    bool containsSelect = text.Contains("SELECT");
                    bool containsWhere = text.Contains("WHERE");
                    bool containsFrom = text.Contains("FROM");

                    string input = Text;

                    // With table name T, "AGE GT 5" becomes "SELECT * FROM T WHERE AGE GT 5" and
                    // "SELECT AGE" becomes "SELECT AGE FROM T". Text that contains FROM, or WHERE
                    // without SELECT, is used as typed.
                    if (!containsSelect && !containsFrom && !containsWhere)  input = "SELECT * FROM " + Datasets[0].Name + " WHERE " + input;
                    else if (containsSelect && !containsFrom) input += " FROM " + Datasets[0].Name;

                    try
                    {
                        // Exceptions from execution become the error text and keep the window
                        // open.
                        Statement = helper.Execute(input);
                    }
                    catch (Exception ex)
                    {
                        Error = ex.Message;
                        return;
                    }

                    // When parsing failed this check is skipped, so the parser's own first error
                    // is shown below instead.
                    if (helper.Parser.Errors.Count == 0 && !(Statement is Select))
                    {
                        Error = "Only a single select statement is allowed";
                        return;
                    }

                    // The trial run below evaluates the select's condition.
                    if (Statement is Select select)
                        Expression = select.Query.From?.Where?.Expression;
                }

                // Only the first parser error is shown.
                if (helper.Parser.Errors.Count > 0) Error = helper.Parser.Errors[0].Message;
                else
                {
                    //try to evaluate the filter
                    try
                    {
                        // Trial run: a select of the condition alone from the first dataset's
                        // table. Its result is discarded; only whether it throws matters.
                        Interpreter interpreter = new Interpreter(helper.DataTables);
                        new Select()
                        {
                            Query = new SelectQuery()
                            {
                                Expressions = new ExpressionsList(new[] { Expression }),
                                From = new From()
                                {
                                     Table = new Table()
                                     {
                                         Identifier = Datasets[0].Name
                                     }
                                }
                            }
                        }.Interpret(interpreter);
                    }
                    catch (Exception ex)
                    {
                        Error = ex.Message;
                        return;
                    }

                    // Success clears any earlier error before closing.
                    Error = null;
                    EmptySubmission = false;
                    Canceled = false;
                    Close();
                }
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Statement is cleared but Expression is left as it was, so callers should check
            // Canceled first.
            Canceled = true;
            EmptySubmission = false;
            Statement = null;
            Close();
        }

        public void Show(Action Action)
        {
            // Shows the window without blocking. Action runs after it closes, whatever the
            // outcome, so it should read Canceled.
            Show();
            Closed += (sender, e) =>
            {
                Action();
            };
        }

        protected override void OnDatasetsPropertyChanged()
        {
            base.OnDatasetsPropertyChanged();
            // With no datasets there is nothing to set up. More than one is rejected, since Done
            // and the trial run use only Datasets[0].
            if (Datasets.Length == 0) return;
            if (Datasets.Length > 1) throw new ArgumentException("Cannot create filter accross multiple datasets");

            // The panel setup waits for the editor to load and the panel to become visible, so it
            // can run well after Datasets was set.
            Editor.ExecuteOnLoad(() =>
            {
                Editor.UIPanel.ExecuteOnVisible(() =>
                {
                    Editor.UIPanel.Table = Datasets[0].ToSQLTable();
                    // A filter given to the constructor is loaded into the panel, so no default
                    // line is added.
                    if (_UIPanelLoaded)
                    {
                        return;
                    }
                    else if (_firstTime && string.IsNullOrEmpty(Text))
                    {
                        _firstTime = false;
                        // Defaults to the dataset's first variable. The condition line is for the
                        // column whose tag is that variable, and Text then mirrors the panel's
                        // SQL.
                        if (InitialVariable == null) InitialVariable = Datasets[0].Variables[0];
                        (Editor.UIPanel as ConditionEditorPanel).AddLine(Editor.UIPanel.Table.DataColumns.First(c => c.Tag == InitialVariable));
                        Text = Editor.UIPanel.ToSQL();
                    }
                    else
                    {
                        (Editor.UIPanel as ConditionEditorPanel).AddLine();
                    }
                });


                // Forces the SQL text box to render again once it is visible.
                Editor.SQLSyntaxTB.ExecuteOnVisible(() => { Editor.SQLSyntaxTB.InvalidateVisual(); });
            });
        }
        #endregion
    }
}
