using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Utilities;
using Utilities.Collections;

namespace DataModel.Data
{
    /// <summary>
    /// Collection of values that only allows one variable to exist at a time.
    /// </summary>
    public class SortInfoCollection : ObservableCollection<SortInfo>, IVariableReferenceHolder
    {
        /// <summary>
        /// Gets or sets whether or not to suppress change notifications.
        /// </summary>
        public bool SuppressNotifications { get; set; }

        /// <summary>
        /// Quick lookup of a specific sortinfo for a variable.
        /// </summary>
        Dictionary<Variable, SortInfo> _infoPerVariable = new Dictionary<Variable, SortInfo>();


        /// <summary>
        /// Default constructor.
        /// </summary>
        public SortInfoCollection() { }


        /// <summary>
        /// Constructs this collection with the given enumerable collection of sortinfo.
        /// </summary>
        /// <param name="SortInfo">Enumerable of sortinfo objects to initialize this collection.</param>
        public SortInfoCollection(IEnumerable<SortInfo> SortInfo) : base(SortInfo)
        {
            foreach (var si in SortInfo)
            {
                // When two entries share a variable, the lookup keeps the last one while the list
                // keeps both. An entry with no variable yet is listed only.
                if (si.Variable != null)
                    _infoPerVariable[si.Variable] = si;
            }
        }

        /// <summary>
        /// Allows direct access to a the sortinfo structures by variable.
        /// </summary>
        /// <param name="Variable">Variable to access.</param>
        /// <returns>Sortinfo associated with the variable.</returns>
        public SortInfo this[Variable Variable]
        {
            get
            {
                SortInfo info = null;
                if (_infoPerVariable.TryGetValue(Variable, out info))
                {
                    return info;
                }
                return null;
            }
            set
            {
                SortInfo info = null;
                if (_infoPerVariable.TryGetValue(Variable, out info))
                {
                    // An existing entry is replaced in place or removed, so its sort position
                    // stays the same.
                    int index = IndexOf(info);
                    if (value == null)
                    {
                        RemoveAt(index);
                    }
                    else
                    {
                        this[index] = value;
                    }
                }
                else if (value != null)
                {
                    // A new entry must belong to the indexed variable; the check compares
                    // references, unless the variable type overrides the operator.
                    if (value.Variable != Variable)
                    {
                        throw new InvalidOperationException("SortInfo given is not compatible with variable");
                    }
                    Add(value);
                }
            }
        }


        /// <summary>
        /// Fires change notification event.
        /// </summary>
        /// <param name="Notification">Notification arguments to fire.</param>
        public void FireChangeNotification(NotifyCollectionChangedEventArgs Notification)
        {
            OnCollectionChanged(Notification);
        }


        /// <summary>
        /// Raises the CollectionChanged event with the provided arguments.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While notifications are suppressed, events are dropped rather than queued, so
            // listeners have to be refreshed afterwards.
            if (!SuppressNotifications)
            {
                base.OnCollectionChanged(e);
            }
        }


        /// <summary>
        /// Clears all items, while also clearing quick lookup.
        /// </summary>
        protected override void ClearItems()
        {
            _infoPerVariable.Clear();
            base.ClearItems();
        }


        /// <summary>
        /// Inserts an item at the given index, while adding it to quick lookup.
        /// </summary>
        protected override void InsertItem(int index, SortInfo item)
        {
            // The lookup is updated before the list, so a handler of the change event already sees
            // the new entry by variable. An entry with no variable yet waits for Resolve.
            if (item.Variable != null)
                _infoPerVariable[item.Variable] = item;
            base.InsertItem(index, item);
        }


        /// <summary>
        /// Removes an item at the given index, while also removing from quick lookup.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (this[index].Variable != null)
                _infoPerVariable.Remove(this[index].Variable);
            base.RemoveItem(index);
        }


        /// <summary>
        /// Sets the item at a given index, while updating quick lookup.
        /// </summary>
        protected override void SetItem(int index, SortInfo item)
        {
            // The replaced entry's variable is removed first, so setting an entry for a different
            // variable leaves no stale key.
            if (this[index].Variable != null)
                _infoPerVariable.Remove(this[index].Variable);
            if (item.Variable != null)
                _infoPerVariable[item.Variable] = item;
            base.SetItem(index, item);
        }


        /// <summary>
        /// Resolves all sortinfo variables in this collection against the given dataset.
        /// </summary>
        /// <param name="Dataset">Dataset to resolve all variables against.</param>
        public void Resolve(Dataset Dataset)
        {
            _infoPerVariable.Clear();
            foreach (var si in this)
            {
                // Each entry resolves itself against the dataset, and the lookup is rebuilt from
                // the entries that have a variable.
                si.Resolve(Dataset);
                if (si.Variable != null)
                {
                    _infoPerVariable[si.Variable] = si;
                }
            }
        }
    }
}
