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
    }
}
