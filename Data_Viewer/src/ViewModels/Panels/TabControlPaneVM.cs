/*
 * Pane view model that wraps the main tab control, titled "Tabs" by default, with its title bar
 * hidden. Unlike the explorer panes, it leaves Visibility at its default.
 */
using CommonWPF.Commands;
using Data_Viewer.ViewModels.Tabs;
using DockableWindows;
using System.Windows;

namespace Data_Viewer.ViewModels.Panels
{
    public class TabControlPaneVM : PaneVM<TabControlVM<TabItemVM>>
    {
        public TabControlPaneVM(TabControlVM<TabItemVM> InnerDataContext) : this("Tabs", InnerDataContext)
        {
        }

        public TabControlPaneVM(string Title, TabControlVM<TabItemVM> InnerDataContext)
        {
            this.Title = Title;
            this.InnerDataContext = InnerDataContext;

            this.ShowTitleBar = false;
        }
    }
}
