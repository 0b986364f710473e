using System.ComponentModel;

namespace CommonWPF.Views
{
    /// <summary>
    /// An entry of an OptionsList. The list's search matches SearchID or AltSearchID; a ListOption
    /// without content shows ImageSource and SearchID.
    /// </summary>
    public class ListOptionItem : INotifyPropertyChanged
    {
        private object _imageSource;

        public virtual string SearchID
        {
            get { return null; }
        }

        public virtual string AltSearchID
        {
            get { return null; }
        }

        /// <summary>
        /// An ImageSource or an image URI.
        /// </summary>
        public object ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; OnPropertyChanged("ImageSource"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
