/*
 * Tree node for a view: it shows the given name with a fixed view icon and stores a Path string.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    public class ViewNodeVM : NodeVM
    {
        public static readonly ImageSource ViewIcon = new BitmapImage(new System.Uri("/Data_Viewer;component/Resources/NodeIcons/dataview.png", System.UriKind.Relative));

        public string Path { get; set; }

        public ViewNodeVM(string Name)
        {
            this.Name = Name;
            Icon = ViewIcon;
        }
    }
}
