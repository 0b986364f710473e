using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataModel.Data.DataFiles.Variables;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    /// <summary>
    /// Tree node for a comment. It keeps a Variable and the Index it was created with, and Index
    /// stands in when Variable is null.
    /// </summary>
    public class CommentNodeVM : NodeVM
    {
        public static readonly ImageSource CommentIcon = new BitmapImage(new System.Uri("/Data_Viewer;component/Resources/General/comm.png", System.UriKind.Relative));

        private Variable _variable;

        /// <summary>
        /// Gets or sets the variable this node is representing.
        /// </summary>
        public Variable Variable
        {
            get { return _variable; }
            set { _variable = value; }
        }

        /// <summary>
        /// Gets or sets the index of the variable this node was created with.
        /// This is for converting back to a variable. If "Variable" is null, this value should be used.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Variable is not set here and stays null until assigned, so Index is the only link back
        /// to a variable.
        /// </summary>
        public CommentNodeVM(string Name, int Index)
        {
            this.Name = Name;
            Icon = CommentIcon;
            this.Index = Index;
        }

        private int _index;
    }
}
