/*
 * Base for blocks that let the user pick a block from a list of options. When an option is
 * clicked, the list closes and the chosen block is applied in one of two ways. If it has the same
 * type as this selector, its state is copied in; otherwise it takes this block's place. After a
 * replacement, the options list opens again only while the block still has no value.
 */
using CommonWPF.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace SQLEditor.Blocks
{
    public abstract class BaseBlockSelector : BaseBlock
    {
        public static readonly DependencyProperty BlockOptionsProperty = DependencyProperty.Register("BlockOptions", typeof(IEnumerable<Object>), typeof(BaseBlockSelector));
        public IEnumerable<Object> BlockOptions
        {
            get { return (IEnumerable<Object>)GetValue(BlockOptionsProperty); }
            set { SetValue(BlockOptionsProperty, value); }
        }
        public abstract bool IsOptionsListOpen { get; set; }

        public BaseBlockSelector()
        {
        }

        private void BlockDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnRemove();
        }

        /// <summary>
        /// The option takes this block's creator once this block has a value; otherwise this
        /// selector becomes the option's creator.
        /// </summary>
        protected virtual void SelectOption(BaseBlock Option)
        {
            if (HasValue)
            {
                Option.Creator = Creator;
            }
            else
            {
                Option.Creator = this;
            }
            // Same-type options, such as operator choices, are copied in place and only the editor
            // is notified. Options of any other type go through ReplaceWith.
            if (Option.GetType() == this.GetType())
            {
                CopyFrom(Option);
                if (Editor != null)
                {
                    Editor.OnUpdated();
                }
                return;
            }
            ReplaceWith(Option);
        }

        protected override void OnReplace()
        {
            base.OnReplace();
            // The list is reopened for a block that is still empty and closed for one that has a
            // value.
            IsOptionsListOpen = !HasValue;
        }

        public virtual void OptionClicked(CommonWPF.Views.ListOption Option)
        {
            // The clicked list item's DataContext must be a BlockOption, or the cast throws.
            BlockOption Op = (BlockOption)Option.DataContext;
            IsOptionsListOpen = false;
            SelectOption(Op.Block);
        }
    }
}
