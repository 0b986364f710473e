/*
 * Wraps a block as an entry in a searchable option list: the block's friendly name is the main
 * search key and its label the alternate one. Each setter raises a property-changed notification,
 * so bound list views refresh.
 */
using CommonWPF;
using CommonWPF.Views;
using SQLEditor.Blocks;

namespace SQLEditor
{
    public class BlockOption : ListOptionItem
    {
        private string _text;
        private string _altText;
        private BaseBlock _block;
        public string Text
        {
            get { return _text; }
            protected set { _text = value; OnPropertyChanged("Text"); }
        }
        public string AltText
        {
            get { return _altText; }
            protected set { _altText = value; OnPropertyChanged("AltText"); }
        }
        public override string SearchID
        {
            get { return Text; }
        }
        public override string AltSearchID
        {
            get { return AltText; }
        }
        public BaseBlock Block
        {
            get { return _block; }
            // Setting Block also resets Text to the block's friendly name, or to null when the
            // block is null.
            protected set { _block = value; if (_block == null) { Text = null; } else { Text = _block.FriendlyName; }; OnPropertyChanged("Block"); }
        }

        public BlockOption(BaseBlock Block)
            : this(Block, null)
        {
        }

        public BlockOption(BaseBlock Block, object ImageSource)
        {
            // The block must not be null, because its FriendlyName and Label are read directly on
            // the next lines.
            this.Block = Block;
            this.Text = Block.FriendlyName;
            this.AltText = Block.Label;
            this.ImageSource = ImageSource;
        }
    }
}
