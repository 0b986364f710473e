/*
 * Gives the comparison in the middle of a condition. It starts as the "[Operator]" placeholder,
 * which has no value, and offers ten preset operator blocks whose Text is the operator itself.
 */
using System;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// A selector for the comparison of a condition; NOT goes only with IN and LIKE, as the parser
    /// allows.
    /// </summary>
    public class RelationalOperatorBlock : BlockSelector
    {
        public RelationalOperatorBlock()
        {
            Text = "[Operator]";
            FriendlyName = "Relational Operator";
            Foreground = new SolidColorBrush(Colors.DarkOrange);
            // Hides the delete button, so the operator can be changed but not removed from its
            // condition.
            IsRemovable = false;
        }

        protected override void OnAdd()
        {
            // Built once, when the block first enters an editor; a chosen option gets OnAdd
            // through ReplaceWith and builds its own list, so it can be changed again.
            BlockOptions = new System.Collections.ObjectModel.ObservableCollection<Object>
            {
                new BlockOption(new RelationalOperatorBlock {Text="=", FriendlyName="="}),
                new BlockOption(new RelationalOperatorBlock {Text="!=", FriendlyName="!="}),
                new BlockOption(new RelationalOperatorBlock {Text=">", FriendlyName=">"}),
                new BlockOption(new RelationalOperatorBlock {Text=">=", FriendlyName=">="}),
                new BlockOption(new RelationalOperatorBlock {Text="<", FriendlyName="<"}),
                new BlockOption(new RelationalOperatorBlock {Text="<=", FriendlyName="<="}),
                new BlockOption(new RelationalOperatorBlock {Text="IN", FriendlyName="IN"}),
                new BlockOption(new RelationalOperatorBlock {Text="NOT IN", FriendlyName="NOT IN"}),
                new BlockOption(new RelationalOperatorBlock {Text="LIKE", FriendlyName="LIKE"}),
                new BlockOption(new RelationalOperatorBlock {Text="NOT LIKE", FriendlyName="NOT LIKE"}),
            };
        }

        public override string ToSQL()
        {
            // The placeholder yields "[OPERATOR]".
            return Text.ToUpper();
        }
    }
}
