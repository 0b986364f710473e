/*
 * Holds an observable list of arbitrary items for a dock panel. Replacing the whole list raises
 * PropertyChanged. Additions and removals inside it are reported by the ObservableCollection
 * itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Data_Viewer.ViewModels.Panels
{
    public class DockPanelVM : INotifyPropertyChanged
    {
        private ObservableCollection<object> _items;
        public ObservableCollection<object> Items {
            get { return _items; }
            set { _items = value; OnPropertyChanged("Items"); }
        }

        public DockPanelVM()
        {
            // The list starts empty rather than null.
            this.Items = new ObservableCollection<object>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
