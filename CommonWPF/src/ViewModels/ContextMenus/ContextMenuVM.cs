using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CommonWPF.ViewModels.ContextMenus
{
    /// <summary>
    /// View model of a context menu; a null item stands for a separator. The style with the key
    /// {ComponentResourceKey TypeInTargetAssembly={x:Type ContextMenuVM}, ResourceId=ContextMenuStyle}
    /// (Themes/Generic.xaml) shows it as a ContextMenu whose DataContext is this view model; each
    /// command gets the menu's PlacementTarget as its parameter.
    /// </summary>
    public class ContextMenuVM : INotifyPropertyChanged
    {
        private ObservableCollection<MenuItemVM> _items;

        public ObservableCollection<MenuItemVM> Items
        {
            get { return _items; }
            set { _items = value; OnPropertyChanged(nameof(Items)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ContextMenuVM()
        {
            Items = new ObservableCollection<MenuItemVM>();
        }

        public ContextMenuVM(params MenuItemVM[] items)
        {
            Items = new ObservableCollection<MenuItemVM>(items);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
