/*
 * Keeps a dictionary from each non-null item to the number of times it occurs. Every insert,
 * remove, replace and clear updates it, so a membership test is a hash lookup. Null items are not
 * counted and are found by scanning.
 */
using System.Collections.Generic;

namespace Utilities.Collections
{
    /// <summary>
    /// A bulk observable collection that keeps a count of each item in a hash table, so Contains
    /// answers without a scan and IndexOf scans only for items that are present.
    /// </summary>
    public class HashedObservableCollection<T> : BulkObservableCollection<T>
    {
        private readonly Dictionary<T, int> _counts = new Dictionary<T, int>();

        public HashedObservableCollection() { }

        /// <summary>
        /// Builds the counts from the items the base constructor copied in.
        /// </summary>
        public HashedObservableCollection(IEnumerable<T> Collection) : base(Collection)
        {
            foreach (T item in this)
            {
                Count(item, 1);
            }
        }

        /// <summary>
        /// Hides the base method rather than overriding it, so a call through a base-typed
        /// reference still scans. Null goes to the scan because nulls are never keys.
        /// </summary>
        public new bool Contains(T Item)
        {
            return Item == null ? base.Contains(Item) : _counts.ContainsKey(Item);
        }

        public new int IndexOf(T Item)
        {
            return Contains(Item) ? base.IndexOf(Item) : -1;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Count(item, 1);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Count(item, -1);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            Count(old, -1);
            Count(item, 1);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _counts.Clear();
        }

        private void Count(T Item, int Change)
        {
            if (Item == null)
            {
                return;
            }

            // The count starts at 0 for an unseen item. At 0 or below the key is removed, so a key
            // means at least one copy is present: adding x twice gives 2, and removing one leaves
            // 1, so Contains stays true.
            int count;
            _counts.TryGetValue(Item, out count);
            count += Change;
            if (count > 0)
            {
                _counts[Item] = count;
            }
            else
            {
                _counts.Remove(Item);
            }
        }
    }
}
