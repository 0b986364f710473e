/*
 * Selects one of four arithmetic operators. It starts as an "[Operator]" placeholder that cannot
 * be removed, and once added it offers option blocks of its own type, each carrying one symbol.
 */
using CommonWPF.Extensions;
using CommonWPF.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SQLEditor.Blocks
{
    public class ArithmeticOperatorBlock : BlockSelector
    {
        public ArithmeticOperatorBlock()
        {
            Text = "[Operator]";
            FriendlyName = "Arithmetic Operator";
            Foreground = new SolidColorBrush(Colors.DarkKhaki);
            IsRemovable = false;
        }
        protected override void OnAdd()
        {
            // The options are built on add, not in the constructor. Each one is a fresh
            // ArithmeticOperatorBlock whose Text is the symbol later emitted as SQL.
            BlockOptions = new System.Collections.ObjectModel.ObservableCollection<Object>
            {
                new BlockOption(new ArithmeticOperatorBlock {Text="+", FriendlyName="+"}),
                new BlockOption(new ArithmeticOperatorBlock {Text="-", FriendlyName="-"}),
                new BlockOption(new ArithmeticOperatorBlock {Text="*", FriendlyName="*"}),
                new BlockOption(new ArithmeticOperatorBlock {Text="/", FriendlyName="/"}),
            };
        }

        public override string ToSQL()
        {
            // A chosen "+" yields "+", since upper-casing changes only alphabetic text such as the
            // unselected placeholder.
            return Text.ToUpper();
        }
    }
}
