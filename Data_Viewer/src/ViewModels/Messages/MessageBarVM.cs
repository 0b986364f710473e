/*
 * Holds a message bar's text, an identifier and an optional more-info command, and raises
 * PropertyChanged with the property's name after every assignment so bound views refresh.
 */
using System.Windows.Input;
using System.ComponentModel;

namespace Data_Viewer.ViewModels.Messages
{
    public class MessageBarVM : INotifyPropertyChanged
    {
        private string _text;
        public string Text
        {
            get { return _text; }
            // No equality check is made, so assigning the same text again still raises
            // PropertyChanged.
            set 
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }
        private string _messageid;
        public string MessageID
        {
            get { return _messageid; }
            set
            {
                _messageid = value;
                OnPropertyChanged("MessageID");
            }
        }
        private ICommand _moreInfoCommand;
        public ICommand MoreInfoCommand
        {
            get { return _moreInfoCommand; }
            set 
            {
                _moreInfoCommand = value;
                OnPropertyChanged("MoreInfoCommand");
            }
        }
        /// <summary>
        /// Assigns through the setters, so events fire, but nothing can be subscribed yet;
        /// MessageID is left null without an event.
        /// </summary>
        public MessageBarVM()
        {
            this.Text = null;
            this.MoreInfoCommand = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {

            // Skips raising when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }

    }
}
