/*
 * A bindable list entry. Each of its three properties raises PropertyChanged with its own name on
 * every set, even when the value does not change.
 */
using System.ComponentModel;

namespace ComboCheckBox
{
    /// <summary>
    /// One entry of a CheckComboBox: a variable name and label, ticked or not.
    /// </summary>
    public class Item : INotifyPropertyChanged
    {
        private string _name;
        private string _label;
        private bool _isChecked;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged("Label"); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A check box bound to IsChecked, as in CheckComboBox's template, listens here, so setting
        /// IsChecked in code ticks or unticks it.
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
