/*
 * Base for filters that select row indices from a dataset, storing each result per dataset. Apply
 * clears NeedsRefresh and returns the stored set when caching is on; otherwise it calls the
 * subclass's GetIndices and stores that result. Setting NeedsRefresh to true empties the store, so
 * the next Apply recomputes. Subclasses also supply serialization and Copy, and can call CopyTo to
 * carry over the enabled flag and name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.Filters
{
	public abstract class DataFilter : INotifyPropertyChanged, ISerializable
	{
		private bool _needsRefresh;
		private bool _isEnabled = true;
		private string _fullName;
		private Dictionary<Dataset, HashSet<int>> _cache = new Dictionary<Dataset, HashSet<int>>();


		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}
		public bool NeedsRefresh
		{
			get
			{
				return _needsRefresh;
			}
			set
			{
				_needsRefresh = value;
				if (_needsRefresh)
					_cache.Clear();
				OnPropertyChanged("NeedsRefresh");
			}
		}
		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				_fullName = value;
				OnPropertyChanged("FullName");
			}
		}
		/// <summary>
		/// When true, Apply skips the lookup and recomputes on every call, though the result is
		/// still written to Cache.
		/// </summary>
		public bool CacheIsDisabled { get; protected set; }

		protected Dictionary<Dataset, HashSet<int>> Cache
		{
			get
			{
				return _cache;
			}
			private set
			{
				_cache = value;
			}
		}


		protected abstract HashSet<int> GetIndices (Dataset Dataset);

		/// <summary>
		/// Applies the filter and returns selected indices.
		/// </summary>
		/// <param name="Dataset">The dataset to run on.</param>
		/// <returns>A list of selected indices.</returns>
		public HashSet<int> Apply (Dataset Dataset)
		{
			NeedsRefresh = false;

			HashSet<int> indices;
			if (!CacheIsDisabled && Cache.TryGetValue(Dataset, out indices))
				return indices;

			// The same set instance is stored and returned, so later cached Apply calls for this
			// dataset hand out that very instance.
			return Cache[Dataset] = GetIndices(Dataset);
		}

		public abstract void Write(DataBinaryWriter Writer);
		public abstract void Read(DataBinaryReader Reader);
		public abstract DataFilter Copy();

		protected virtual void CopyTo(DataFilter Filter)
		{
			Filter.IsEnabled = IsEnabled;
			Filter.FullName = FullName;
		}
		public override string ToString()
		{
			return FullName ?? base.ToString();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged (string PropName)
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropName));
		}
	}
}
