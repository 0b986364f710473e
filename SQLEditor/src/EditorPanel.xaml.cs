using SQLEditor.Blocks;
using SQLProcessing;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Functions;
using SQLProcessing.Expressions.Functions.Aggregates;
using SQLProcessing.Expressions.Operations;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Operators;
using SQLProcessing.Operators.ConditionalOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Expression = SQLProcessing.Expressions.Expression;

namespace SQLEditor
{
    /// <summary>
    /// The block editor: one line of blocks per expression, each line after the first starting
    /// with the AND/OR that joins it to the lines before. Its SQL is the lines' SQL in order.
    /// </summary>
    public partial class EditorPanel : UserControl
    {
        public static readonly DependencyProperty BlockOptionImageGetterProperty = DependencyProperty.Register("BlockOptionImageGetter", typeof(Func<BlockOption, object>), typeof(EditorPanel));
        public Func<BlockOption, object> BlockOptionImageGetter
        {
            get { return (Func<BlockOption, object>)GetValue(BlockOptionImageGetterProperty); }
            set { SetValue(BlockOptionImageGetterProperty, value); }
        }
        /// <summary>
        /// The table whose columns are offered as variables.
        /// </summary>
        public SQLDataTable Table { get; set; }
        /// <summary>
        /// Starts with the functions the parser knows; a host adds its own to them.
        /// </summary>
        public IEnumerable<FunctionInfo> Functions { get; set; }

        /// <summary>
        /// Raised by OnUpdated whenever a block is picked, typed in or removed.
        /// </summary>
        public event Action<EditorPanel> Update;

        public EditorPanel()
        {
            InitializeComponent();
            Functions = FunctionInfo.CreateAll(new Sin(), new Log(), new Round(), new Max(), new Min(), new Mean());
        }

        public void OnUpdated()
        {
            if (Update != null)
            {
                Update(this);
            }
        }

        public string ToSQL()
        {
            return string.Join(" ", Lines.Children.OfType<Panel>().SelectMany(l => l.Children.OfType<BaseBlock>()).Select(b => b.ToSQL()));
        }

        /// <summary>
        /// Adds a line holding an empty expression.
        /// </summary>
        public virtual void AddLine()
        {
            AddLine(new ExpressionBlock(), null);
        }

        /// <summary>
        /// Adds Block as a new line; a line after the first starts with Joiner, AND when none is
        /// given.
        /// </summary>
        protected void AddLine(BaseBlock Block, Operator Joiner)
        {
            StackPanel line = new StackPanel { Orientation = Orientation.Horizontal };
            if (Lines.Children.Count > 0)
            {
                line.Children.Add(new ConditionalOperatorBlock { Text = Joiner is Or ? "Or" : "And" });
            }
            line.Children.Add(Block);
            Lines.Children.Add(line);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddLine();
            UpdateLayout();
            OnUpdated();
        }

        /// <summary>
        /// Replaces the lines with the blocks of a parsed expression; for a select query, of its
        /// first selected expression. The AND/OR chain at the top is split into lines, so
        /// "a = 1 AND b IN (1, 2) OR c > 3" gives three lines and ToSQL gives that text back.
        /// </summary>
        public void Load(Expression Expression)
        {
            Lines.Children.Clear();
            SelectQuery query = Expression as SelectQuery;
            if (query != null)
            {
                Expression = query.Expressions != null && query.Expressions.Count > 0 ? query.Expressions[0] : null;
            }
            if (Expression != null)
            {
                LoadLines(Expression, null);
            }
        }

        private void LoadLines(Expression Expression, Operator Joiner)
        {
            Conditional conditional = Expression as Conditional;
            if (conditional != null && conditional.Operator is ConditionalOperator)
            {
                LoadLines(conditional.Left, Joiner);
                LoadLines(conditional.Right, conditional.Operator);
                return;
            }
            AddLine(CreateBlock(Expression), Joiner);
        }

        /// <summary>
        /// The block of one expression. Each block writes its parts in the order the parser read
        /// them, so the SQL of the block parses to the same tree. Expressions no block stands for
        /// become an empty expression.
        /// </summary>
        private BaseBlock CreateBlock(Expression Expression)
        {
            Operation operation = Expression as Operation;
            if (operation != null)
            {
                BlockContainer block;
                BlockSelector operatorBlock;
                if (operation is Arithmetic)
                {
                    block = new ArithmeticOperationBlock();
                    operatorBlock = new ArithmeticOperatorBlock { IsRemovable = false };
                }
                else if (operation.Operator is ConditionalOperator)
                {
                    block = new BlockContainer();
                    operatorBlock = new ConditionalOperatorBlock();
                }
                else
                {
                    block = new ConditionalOperationBlock();
                    operatorBlock = new RelationalOperatorBlock { IsRemovable = false };
                }
                string identifier = operation.Operator.Identifiers[0].ToUpper();
                operatorBlock.Text = operation.Operator is ConditionalOperator ? (operation.Operator is Or ? "Or" : "And") : operation.OperatorModifier != null ? operation.OperatorModifier + " " + identifier : identifier;
                block.Container.Children.Clear();
                block.Container.Children.Add(CreateBlock(operation.Left));
                block.Container.Children.Add(operatorBlock);
                block.Container.Children.Add(CreateBlock(operation.Right));
                return block;
            }
            if (Expression is Column)
            {
                string name = ((Column)Expression).Identifier;
                SQLDataColumn column = Table == null ? null : Table.DataColumns.FirstOrDefault(c => c.Name.ToUpper().Equals(name.ToUpper()));
                return new VariableBlock(column ?? new SQLDataColumn(name));
            }
            if (Expression is SQLProcessing.Expressions.Array)
            {
                return new ArrayBlock((SQLProcessing.Expressions.Array)Expression);
            }
            if (Expression is Bracket)
            {
                return new BracketBlock { InnerBlock = CreateBlock(((Bracket)Expression).InnerExpression) };
            }
            Function function = Expression as Function;
            if (function != null)
            {
                FunctionInfo info = Functions.FirstOrDefault(f => f.Function.Identifier.ToUpper().Equals(function.Identifier.ToUpper()) && f.Overload.Parameters.Length == function.Parameters.Length)
                    ?? new FunctionInfo(function, new FunctionOverload(new Type[function.Parameters.Length]));
                FunctionBlock block = new FunctionBlock(info);
                BaseBlock[] parameters = block.Container.Children.OfType<BaseBlock>().ToArray();
                for (int i = 0; i < parameters.Length; i++)
                {
                    block.Container.Children[block.Container.Children.IndexOf(parameters[i])] = CreateBlock(function.Parameters[i]);
                }
                return block;
            }
            if (Expression is ConstantExpression)
            {
                return new ValueBlock { Value = ValueBlock.GetText(Expression) };
            }
            return new ExpressionBlock();
        }
    }
}
