/*
 * Holds the image, header, command and tooltip for one ribbon menu entry and notifies bindings of
 * each change through PropertyChanged. The shorter constructor overloads chain to the
 * four-argument one, filling a missing command and tooltip with null. That constructor assigns
 * through the setters, so each field goes through the same notification path as a later change.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Data_Viewer.ViewModels.RibbonBars
{
    public class RibbonMenuItemVM : INotifyPropertyChanged
    {
        private object _imageSource;
        private string _header;
        private ICommand _command;
        private string _tooltip;

        /// <summary>
        /// Typed as object, so any value can be stored; how it is shown depends on the view's
        /// binding.
        /// </summary>
        public object ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public ICommand Command
        {
            get { return _command; }
            // Raises PropertyChanged even when the same command is assigned again.
            set
            {
                _command = value;
                OnPropertyChanged("Command");
            }
        }

        public string Tooltip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
                OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// Leaves all four fields null and raises no events; properties can be set afterwards.
        /// </summary>
        public RibbonMenuItemVM() { }

        /// <summary>
        /// For example, (img, "Open") becomes (img, "Open", null), which becomes (img, "Open",
        /// null, null).
        /// </summary>
        public RibbonMenuItemVM(object ImageSource, string Header) : this(ImageSource, Header, null) { }
        public RibbonMenuItemVM(object ImageSource, string Header, ICommand Command) : this(ImageSource, Header, Command, null) { }
        /// <summary>
        /// The parameters share the property names, so the this qualifier is required; without it
        /// each assignment would write back to the parameter and leave the item empty.
        /// </summary>
        public RibbonMenuItemVM(object ImageSource, string Header, ICommand Command, string Tooltip)
        {
            this.ImageSource = ImageSource;
            this.Header = Header;
            this.Command = Command;
            this.Tooltip = Tooltip;
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {

            // Raises only when at least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
        #endregion
    }
}
