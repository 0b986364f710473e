using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Utilities.Collections
{
    /// <summary>
    /// An observable collection that can drop its notifications while it is changed in bulk and
    /// then tell its listeners once, with a Reset.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, change notifications are dropped, not queued.
        /// </summary>
        public bool SuppressNotifications { get; set; }

        public BulkObservableCollection() { }

        public BulkObservableCollection(IEnumerable<T> Collection) : base(Collection) { }

        /// <summary>
        /// Adds every item and raises one Reset at the end (none while notifications are
        /// suppressed).
        /// </summary>
        public void AddRange(IEnumerable<T> Items)
        {
            bool suppressed = SuppressNotifications;
            SuppressNotifications = true;
            try
            {
                // Copied first, so a range drawn from this collection itself can be added.
                foreach (T item in Items.ToList())
                {
                    Add(item);
                }
            }
            finally
            {
                SuppressNotifications = suppressed;
            }

            FireChangeNotification();
        }

        /// <summary>
        /// Tells the listeners of the given change; by default that the whole collection changed.
        /// </summary>
        public void FireChangeNotification(NotifyCollectionChangedEventArgs Notification = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(Notification ?? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotifications)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!SuppressNotifications)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
