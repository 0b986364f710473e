/*
 * Generic base for panes that host one content view model of type T and may be tied to a freeze
 * dock panel. It also provides close, maximise, minimise and restore commands. Each takes the
 * WindowPane passed as its parameter and either closes it or sets its hosting window's state.
 * Every property setter raises PropertyChanged.
 */
using CommonWPF.Commands;
using DockableWindows;
using System.Windows;

namespace Data_Viewer.ViewModels.Panels
{
    public abstract class PaneVM<T> : BasePaneVM
    {
        private T _innerDataContext;
        public T InnerDataContext
        {
            get { return _innerDataContext; }
            set { _innerDataContext = value; OnPropertyChanged("InnerDataContext"); }
        }

        private WindowDockPanel _dockPanelFreeze;
        public WindowDockPanel DockPanelFreeze
        {
            get { return _dockPanelFreeze; }
            set { _dockPanelFreeze = value; OnPropertyChanged("DockPanelFreeze"); }
        }

        public PaneVM()
        {
            // These commands act on the pane given as the command parameter, not on any stored
            // reference.
            ClosePaneCommand = new DelegateCommand<WindowPane>(p => p.Close());

            MaximizeCommand = new DelegateCommand<WindowPane>(w => w.Window.WindowState = System.Windows.WindowState.Maximized);
            MinimizeCommand = new DelegateCommand<WindowPane>(w => w.Window.WindowState = System.Windows.WindowState.Minimized);
            RestoreCommand = new DelegateCommand<WindowPane>(w => w.Window.WindowState = System.Windows.WindowState.Normal);
        }

        /// <summary>
        /// Defaults to Visible, the enum's zero value, unless a subclass sets Collapsed as the
        /// explorer panes do.
        /// </summary>
        private Visibility _visibility;
        public Visibility Visibility {
            get { return _visibility; }
            set { _visibility = value; OnPropertyChanged("Visibility"); }
        }
    }
}
