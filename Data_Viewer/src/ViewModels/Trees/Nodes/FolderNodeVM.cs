/*
 * Folder-style tree nodes whose icon switches between open and closed images as the node expands
 * or collapses. FolderNodeVM listens to its own PropertyChanged and calls the virtual UpdateIcon
 * on every "IsExpanded" change. Subclasses override UpdateIcon to supply other images.
 * HiddenNodeVM and VisibleNodeVM are folders that cannot be renamed or moved.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommonWPF;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    public class FolderNodeVM : NodeVM
    {
        public static readonly ImageSource FolderIconOpen   = new BitmapImage(new System.Uri("/Data_Viewer;component/Resources/NodeIcons/FolderOpen.png", System.UriKind.Relative));
        public static readonly ImageSource FolderIconClosed = new BitmapImage(new System.Uri("/Data_Viewer;component/Resources/NodeIcons/FolderClosed.png", System.UriKind.Relative));

        public string Path { get; set; }

        public FolderNodeVM() : this(null) { }

        public FolderNodeVM(string Name) : base(Name)
        {
            // The node listens to its own property changes, since NodeVM only raises "IsExpanded"
            // and does not react to it.
            PropertyChanged += FolderNodeVM_PropertyChanged;

            // A new node is not expanded, so this sets the closed icon. Being virtual, it runs a
            // subclass override even before that subclass's constructor body.
            UpdateIcon();
        }

        private void FolderNodeVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsExpanded"))
            {
                UpdateIcon();
            }
        }

        protected virtual void UpdateIcon()
        {
            if (IsExpanded)
            {
                Icon = FolderIconOpen;
            }
            else
            {
                Icon = FolderIconClosed;
            }
        }
    }


    /// <summary>
    /// A fixed folder that uses the hidden-folder .ico images instead of the default PNGs.
    /// </summary>
    public class HiddenNodeVM : FolderNodeVM
    {
        public static readonly ImageSource HiddenFolderIconOpen   = ImageProvider.GetImage("/Resources/NodeIcons/HiddenFolderOpen.ico",   App.AssemblyName, false);
        public static readonly ImageSource HiddenFolderIconClosed = ImageProvider.GetImage("/Resources/NodeIcons/HiddenFolderClosed.ico", App.AssemblyName, false);

        public HiddenNodeVM() : this(null) { }

        public HiddenNodeVM(string Name) : base(Name)
        {
            CanBeRenamed = false;
            CanBeMoved = false;
        }

        protected override void UpdateIcon()
        {
            if (IsExpanded)
            {
                Icon = HiddenFolderIconOpen;
            }
            else
            {
                Icon = HiddenFolderIconClosed;
            }
        }
    }

    /// <summary>
    /// A fixed folder that keeps the default folder icons.
    /// </summary>
    public class VisibleNodeVM : FolderNodeVM
    {
        public VisibleNodeVM() : this(null) { }

        public VisibleNodeVM(string Name) : base(Name)
        {
            CanBeRenamed = false;
            CanBeMoved = false;
        }
    }
}
