/*
 * Each field backs a property that raises PropertyChanged when set. The constructors write the
 * fields directly, so building an entry raises no events. An entry built with a command has an
 * empty Items collection. The constructors that take sub-items leave Command and Icon null, so
 * such an entry works only as a submenu header unless a command is set later.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace CommonWPF.ViewModels.ContextMenus
{
    /// <summary>
    /// View model of one menu entry: header, command, icon (an image URI) and sub-items; a null
    /// sub-item is a separator. An entry with CollapseWhenDisabled is hidden, not greyed, while
    /// its command cannot execute.
    /// </summary>
    public class MenuItemVM : INotifyPropertyChanged
    {
        private string _header;
        private ICommand _command;
        private string _icon;
        private bool _collapseWhenDisabled;

        public string Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged(nameof(Header)); }
        }

        public ICommand Command
        {
            get { return _command; }
            set { _command = value; OnPropertyChanged(nameof(Command)); }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged(nameof(Icon)); }
        }

        public bool CollapseWhenDisabled
        {
            get { return _collapseWhenDisabled; }
            set { _collapseWhenDisabled = value; OnPropertyChanged(nameof(CollapseWhenDisabled)); }
        }

        /// <summary>
        /// Items has no setter, so the collection instance is fixed for the entry's lifetime. Views
        /// follow additions and removals through the collection's own change events.
        /// </summary>
        public ObservableCollection<MenuItemVM> Items { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The optional image is stored as Icon, and a new empty Items collection is created.
        /// </summary>
        public MenuItemVM(string header, ICommand command, string image = null, bool collapseWhenDisabled = false)
        {
            _header = header;
            _command = command;
            _icon = image;
            _collapseWhenDisabled = collapseWhenDisabled;
            Items = new ObservableCollection<MenuItemVM>();
        }

        public MenuItemVM(string header, ICommand command, bool collapseWhenDisabled)
            : this(header, command, null, collapseWhenDisabled)
        {
        }

        /// <summary>
        /// Delegates with collapseWhenDisabled false, so a header with sub-items is shown greyed
        /// rather than hidden.
        /// </summary>
        public MenuItemVM(string header, params MenuItemVM[] items)
            : this(header, false, items)
        {
        }

        public MenuItemVM(string header, bool collapseWhenDisabled, params MenuItemVM[] items)
        {
            _header = header;
            _collapseWhenDisabled = collapseWhenDisabled;
            // The params array is copied into a new collection, so changing that array later does
            // not change Items.
            Items = new ObservableCollection<MenuItemVM>(items);
        }

        /// <summary>
        /// Raising this with no subscribers does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
