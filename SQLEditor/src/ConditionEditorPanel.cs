using SQLEditor.Blocks;
using SQLProcessing;

namespace SQLEditor
{
    /// <summary>
    /// The block editor of a filter: each new line is a condition.
    /// </summary>
    public class ConditionEditorPanel : EditorPanel
    {
        public override void AddLine()
        {
            AddLine(new ConditionalOperationBlock(), null);
        }

        /// <summary>
        /// Adds the condition "column = value" with the value still to be typed.
        /// </summary>
        public void AddLine(SQLDataColumn column)
        {
            ConditionalOperationBlock block = new ConditionalOperationBlock();
            block.Container.Children[0] = new VariableBlock(column);
            ((RelationalOperatorBlock)block.Container.Children[1]).Text = "=";
            block.Container.Children[2] = new ValueBlock();
            AddLine(block, null);
        }
    }
}
