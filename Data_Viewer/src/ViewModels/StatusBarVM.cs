/*
 * Keeps the status bar text in step with the Worker it is given. Each StatusChanged notification
 * sets Text to that work's Text, or to DefaultText when the work is null, and raises
 * PropertyChanged for binding. Setting DefaultText also calls Worker.SetStatus(null) under a lock
 * on Worker.WorkList when no work is listed. This lets an idle status pick up the new default.
 */
using Common;
using Common.Workers;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Data_Viewer.ViewModels
{
    public class StatusBarVM : INotifyPropertyChanged
    {
        // Fields
        public const string DEFAULT_TEXT = "Ready";

        private string _text;
        private string _sideText;
        private string _defaultText;

        // Properties
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public string SideText
        {
            get { return _sideText; }
            set
            {
                _sideText = value;
                OnPropertyChanged("SideText");
            }
        }

        public string DefaultText
        {
            get { return _defaultText; }
            set
            {
                _defaultText = value;
                // The lock needs Worker to be non-null, which is why the constructor assigns
                // Worker before it sets DefaultText.
                lock (Worker.WorkList)
                {
                    // Warning: This may not work correctly due to:
                    // There exists a possibility that a work is being ended is included in Worker.WorkList
                    // and has already executed SetStatus function.
                    // Because this function may be lock-blocked by the Worker.WorkList lock. 
                    if (Worker.WorkList.Count == 0)
                        Worker.SetStatus(null);
                }
            }
        }

        public Worker Worker { get; protected set; }

        // Constructor
        public StatusBarVM(Worker Worker)
        {
            this.Worker = Worker;
            // The handler is not yet subscribed at this point, so Text is set directly on the next
            // line rather than through the SetStatus(null) call in the DefaultText setter.
            DefaultText = DEFAULT_TEXT;
            Text = DefaultText;

            // From here on, every status change overwrites Text.
            this.Worker.StatusChanged += Worker_StatusChanged;
        }

        // Methods
        private void Worker_StatusChanged(Work Work)
        {
            // A null work means nothing is in progress, so the default text is shown.
            if (Work == null)
            {
                Text = DefaultText;
            }
            else
            {
                Text = Work.Text;
            }
        }

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
