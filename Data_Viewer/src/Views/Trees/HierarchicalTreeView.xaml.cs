using Data_Viewer.ViewModels.Trees;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views.Trees
{
    /// <summary>
    /// Interaction logic for HierarchicalTreeView.xaml
    /// </summary>
    public partial class HierarchicalTreeView : TreeView
    {
        public HierarchicalTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tree's DropCommand decides whether the dragged data may land here.
        /// </summary>
        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            TreeVM tree = DataContext as TreeVM;
            if (tree == null || !tree.DropCommand.CanExecute(e))
                e.Effects = DragDropEffects.None;
        }

        private void Tree_Drop(object sender, DragEventArgs e)
        {
            TreeVM tree = DataContext as TreeVM;
            if (tree != null && tree.DropCommand.CanExecute(e))
                tree.DropCommand.Execute(e);
        }
    }
}
