using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SQLEditor.Blocks
{
    /// <summary>
    /// A selector shown as its Text; a click opens its options below it. A Text in square
    /// brackets, such as "[Operator]", is a placeholder and gives the block no value.
    /// </summary>
    public abstract class BlockSelector : BaseBlockSelector
    {
        private TextBlock _textBlock;
        private OptionsPopup _popup;

        public string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }
        public override bool HasValue
        {
            get { return !string.IsNullOrEmpty(Text) && !Text.StartsWith("["); }
        }
        /// <summary>
        /// One popup per block, made on first opening; closing it by any route sets this false.
        /// </summary>
        public override bool IsOptionsListOpen
        {
            get { return _popup != null && _popup.SourceBlock == this; }
            set
            {
                if (value)
                {
                    if (_popup == null)
                    {
                        _popup = new OptionsPopup { StaysOpen = false };
                    }
                    _popup.SourceBlock = this;
                }
                else if (_popup != null)
                {
                    _popup.SourceBlock = null;
                }
            }
        }

        public BlockSelector()
        {
            _textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand, Margin = new Thickness(2, 0, 2, 0) };
            _textBlock.MouseLeftButtonUp += (s, e) => IsOptionsListOpen = true;
            BlockDeleteButton deleteButton = new BlockDeleteButton { VerticalAlignment = VerticalAlignment.Center };
            deleteButton.Click += (s, e) => OnRemove();
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_textBlock);
            panel.Children.Add(deleteButton);
            Content = panel;
        }

        public override void CopyFrom(BaseBlock Block)
        {
            base.CopyFrom(Block);
            Text = ((BlockSelector)Block).Text;
        }
    }
}
