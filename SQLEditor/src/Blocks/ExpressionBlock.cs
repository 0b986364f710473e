using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// Stands for any expression not chosen yet; picking an option replaces it.
    /// </summary>
    public class ExpressionBlock : BlockSelector
    {
        /// <summary>
        /// The options are made anew at each opening, so they follow the editor's current table and
        /// functions, and a block that was once picked and placed is never offered again.
        /// </summary>
        public override bool IsOptionsListOpen
        {
            get { return base.IsOptionsListOpen; }
            set
            {
                if (value)
                {
                    ObservableCollection<Object> options = new ObservableCollection<Object>();
                    EditorPanel editor = Editor;
                    if (editor != null && editor.Table != null)
                    {
                        foreach (SQLProcessing.SQLDataColumn column in editor.Table.DataColumns)
                        {
                            options.Add(new BlockOption(new VariableBlock(column)));
                        }
                    }
                    options.Add(new BlockOption(new ValueBlock()));
                    if (editor != null)
                    {
                        foreach (FunctionInfo function in editor.Functions)
                        {
                            options.Add(new BlockOption(new FunctionBlock(function)));
                        }
                    }
                    options.Add(new BlockOption(new BracketBlock()));
                    options.Add(new BlockOption(new ArrayBlock()));
                    options.Add(new BlockOption(new ArithmeticOperationBlock()));
                    options.Add(new BlockOption(new ConditionalOperationBlock()));
                    BlockOptions = options;
                }
                base.IsOptionsListOpen = value;
            }
        }

        public ExpressionBlock()
        {
            Text = "[Expression]";
            FriendlyName = "Expression";
            Foreground = new SolidColorBrush(Colors.Gray);
            // Nothing to take away: removing it would only put back another empty expression.
            IsRemovable = false;
        }

        protected override void OnAdd()
        {
        }

        /// <summary>
        /// Until something is picked this yields "[EXPRESSION]", like the operator placeholders.
        /// </summary>
        public override string ToSQL()
        {
            return Text.ToUpper();
        }
    }
}
