/*
 * Selects between And and Or, defaulting to And, and cannot be removed. Its options are built when
 * it is added, each a block of its own type carrying one keyword.
 */
using CommonWPF.Extensions;
using CommonWPF.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    public class ConditionalOperatorBlock : BlockSelector
    {
        public ConditionalOperatorBlock()
        {
            Text = "And";
            FriendlyName = "Conditional Operator";
            Foreground = new SolidColorBrush(Colors.Tomato);
            IsRemovable = false;
        }
        protected override void OnAdd()
        {
            // Each option's Text doubles as its friendly name, so the list shows the same word
            // that ends up in the SQL.
            BlockOptions = new System.Collections.ObjectModel.ObservableCollection<Object>
            {
                new BlockOption(new ConditionalOperatorBlock{Text = "And", FriendlyName="And"}),
                new BlockOption(new ConditionalOperatorBlock{Text = "Or", FriendlyName="Or"}),
            };
        }

        public override string ToSQL()
        {
            // "And" becomes "AND" and "Or" becomes "OR" in the generated SQL.
            return Text.ToUpper();
        }
    }
}
