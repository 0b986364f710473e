/*
 * Base view model for dockable panes. It holds the command slots the docking views bind to, along
 * with title, focus and title-bar flags. Setting any of the flag or text properties raises
 * PropertyChanged, so bound views update. The window commands other than ClosePaneCommand are
 * plain auto-properties and raise no notification. Subclasses therefore assign them in their
 * constructors, before any binding reads them.
 */
using CommonWPF.Commands;
using DockableWindows;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Data_Viewer.ViewModels.Panels
{
    public abstract class BasePaneVM : INotifyPropertyChanged
    {
        public BasePaneVM()
        {
            // Starts as the inverse of the saved DistinctCountColumn setting: a saved true gives
            // false here.
            this.ShowDistinctColumnCount = !Properties.Settings.Default.DistinctCountColumn;
        }

        #region Commands
        /// <summary>
        /// These command properties raise no PropertyChanged, so changing one after binding will
        /// not reach the view.
        /// </summary>
        public ICommand MaximizeCommand { get; set; }
        public ICommand MinimizeCommand { get; set; }
        public ICommand RestoreCommand { get; set; }
        public ICommand OnCloseCommand { get; set; }
        public ICommand OnDragStartCommand { get; set; }
        public ICommand OnDragStopCommand { get; set; }
        public ICommand LocationChangedCommand { get; set; }

        public ICommand ClosePaneCommand
        {
            get { return _closePaneCommand; }
            set { _closePaneCommand = value; OnPropertyChanged("ClosePaneCommand"); }
        }
        private ICommand _closePaneCommand;
        #endregion

        #region Properties
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        private string _title;

        public bool StayOnTop
        {
            get { return _stayOnTop; }
            set { _stayOnTop = value; OnPropertyChanged("StayOnTop"); }
        }
        private bool _stayOnTop;

        public bool ShowTitleBar
        {
            get { return _showTitleBar; }
            set { _showTitleBar = value; OnPropertyChanged("ShowTitleBar"); }
        }

        public bool ShowDistinctColumnCount
        {
            get { return _showDistinctColumnCount; }
            set { _showDistinctColumnCount = value; OnPropertyChanged("ShowDistinctColumnCount"); }
        }
        private bool _showDistinctColumnCount;

        public bool IsPanelFocused
        {
            get { return _isPanelFocused; }
            set { _isPanelFocused = value; OnPropertyChanged("IsPanelFocused"); }
        }
        private bool _isPanelFocused;

        public DateTime LastFocusedTime
        {
            get { return _lastFocusedTime; }
            set { _lastFocusedTime = value; OnPropertyChanged("LastFocusedTime"); }
        }
        private DateTime _lastFocusedTime;
        /// <summary>
        /// Defaults to true, so panes show a title bar unless a subclass turns it off, as
        /// TabControlPaneVM does.
        /// </summary>
        private bool _showTitleBar = true;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no one is subscribed.
        /// Callers pass string literals, so renaming a property also means changing the literal in
        /// its setter.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
