using Common.Workers;
using System.ComponentModel;

namespace Data_Viewer.ViewModels
{
    /// <summary>
    /// Window title that follows the Worker's current work. It shows DefaultText when the Worker
    /// reports no work (null).
    /// </summary>
    public class TitleVM : INotifyPropertyChanged
    {
        // Fields
        public const string DEFAULT_TEXT = "Datasly";

        private string _text;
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

        public string DefaultText
        {
            get { return _defaultText; }
            set
            {
                _defaultText = value;
                // Locked on WorkList so the emptiness check and the reset cannot interleave with
                // work being added or removed. A running work's title is never overwritten by the
                // default.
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
        public TitleVM(Worker Worker)
        {
            this.Worker = Worker;
            // Worker must be set before DefaultText, whose setter reads Worker.WorkList. Text is
            // assigned directly since no handler is attached yet.
            DefaultText = DEFAULT_TEXT;
            Text = DefaultText;

            this.Worker.StatusChanged += Worker_StatusChanged;
        }

        // Methods
        private void Worker_StatusChanged(Work Work)
        {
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
