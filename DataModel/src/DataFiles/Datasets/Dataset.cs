using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.Filters;
using DataModel.Extensions;
using Utilities.Collections;

namespace DataModel.Data.DataFiles.Datasets
{
    /// <summary>
    /// A table held by column: Variables[k].Values[i] is row i. Datasets are told apart by
    /// reference.
    /// </summary>
    public class Dataset : INotifyPropertyChanged, ISerializable
    {
        private string _name;
        private HashedObservableCollection<Variable> _variables;
        private HashedObservableCollection<Variable> _hiddenVariables;
        private SortInfoCollection _sortDescriptions;
        private DataFilter _filter;
        private DataChanges _changes;
        private bool _isFormats;
        private bool _isLoading;
        private bool _isDerivedDataset;
        private string _variableViewFilter;

        #region Constructors

        public Dataset()
        {
            _variables = new HashedObservableCollection<Variable>();
            _hiddenVariables = new HashedObservableCollection<Variable>();
            _sortDescriptions = new SortInfoCollection();
            Actions = new List<BaseAction>();
        }

        public Dataset(string Name, params Variable[] Variables) : this()
        {
            _name = Name;
            _variables = new HashedObservableCollection<Variable>(Variables);
        }

        #endregion Constructors

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public HashedObservableCollection<Variable> Variables
        {
            get { return _variables; }
            set { _variables = value; OnPropertyChanged(nameof(Variables)); }
        }

        /// <summary>
        /// Variables kept with the data but not shown.
        /// </summary>
        public HashedObservableCollection<Variable> HiddenVariables
        {
            get { return _hiddenVariables; }
            set { _hiddenVariables = value; OnPropertyChanged(nameof(HiddenVariables)); }
        }

        public SortInfoCollection SortDescriptions
        {
            get { return _sortDescriptions; }
            set { _sortDescriptions = value; OnPropertyChanged(nameof(SortDescriptions)); }
        }

        /// <summary>
        /// The row filter; null for none.
        /// </summary>
        public DataFilter Filter
        {
            get { return _filter; }
            set { _filter = value; OnPropertyChanged(nameof(Filter)); }
        }

        /// <summary>
        /// Rows loaded so far: the longest column.
        /// </summary>
        public int Observations
        {
            get { return _variables.Concat(_hiddenVariables).Select(v => v.Values.Count).DefaultIfEmpty(0).Max(); }
        }

        /// <summary>
        /// What changed since the dataset was last saved.
        /// </summary>
        public DataChanges Changes
        {
            get { return _changes; }
            set { _changes = value; OnPropertyChanged(nameof(Changes)); }
        }

        /// <summary>
        /// Whether the dataset is a catalogue of formats.
        /// </summary>
        public bool IsFormats
        {
            get { return _isFormats; }
            set { _isFormats = value; OnPropertyChanged(nameof(IsFormats)); }
        }

        /// <summary>
        /// Whether rows are still being loaded.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        /// <summary>
        /// Whether the dataset is the result of a query rather than a file.
        /// </summary>
        public bool IsDerivedDataset
        {
            get { return _isDerivedDataset; }
            set { _isDerivedDataset = value; OnPropertyChanged(nameof(IsDerivedDataset)); }
        }

        public DatasetID ID { get; set; }

        /// <summary>
        /// The user's actions on this dataset, kept to be saved as a data view.
        /// </summary>
        public List<BaseAction> Actions { get; set; }

        /// <summary>
        /// The filter text of the variable tree.
        /// </summary>
        public string VariableViewFilter
        {
            get { return _variableViewFilter; }
            set { _variableViewFilter = value; OnPropertyChanged(nameof(VariableViewFilter)); }
        }

        /// <summary>
        /// How a text file was read, for reading it again.
        /// </summary>
        public char Delimiter { get; set; }
        public bool HasHeader { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Tells the views that cell colours changed.
        /// </summary>
        public void RefreshColors()
        {
            OnPropertyChanged(nameof(RefreshColors));
        }

        /// <summary>
        /// A deep copy, of the same type: changing the copy leaves this dataset as it is.
        /// </summary>
        public Dataset Copy()
        {
            Dataset copy = (Dataset)Activator.CreateInstance(GetType(), true);
            CopyTo(copy);
            return copy;
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void CopyTo(Dataset Dataset)
        {
            Dataset._name = _name;
            Dataset._variables = new HashedObservableCollection<Variable>(_variables.Select(v => v.Copy()));
            Dataset._hiddenVariables = new HashedObservableCollection<Variable>(_hiddenVariables.Select(v => v.Copy()));

            // The sort entries follow the copied variables, which stand in the same order.
            Dictionary<Variable, Variable> copies = new Dictionary<Variable, Variable>();
            foreach (var pair in this.AllVariables().Zip(Dataset.AllVariables(), (original, copy) => new { original, copy }))
            {
                copies[pair.original] = pair.copy;
            }
            Dataset._sortDescriptions = new SortInfoCollection(_sortDescriptions
                .Where(s => s.Variable != null && copies.ContainsKey(s.Variable))
                .Select(s => new SortInfo(copies[s.Variable], s.Ascending)));

            Dataset._filter = _filter == null ? null : _filter.Copy();
            Dataset._changes = _changes;
            Dataset._isFormats = _isFormats;
            Dataset._isDerivedDataset = _isDerivedDataset;
            Dataset._variableViewFilter = _variableViewFilter;
            Dataset.ID = ID;
            Dataset.Actions = new List<BaseAction>(Actions);
            Dataset.Delimiter = Delimiter;
            Dataset.HasHeader = HasHeader;
        }

        #endregion Protected Methods

        #region IO

        public virtual void Write(DataBinaryWriter Writer)
        {
            Writer.Write(_name);
            Writer.Write(_variables);
            Writer.Write(_hiddenVariables);
            Writer.Write(_sortDescriptions);
            Writer.Write(_filter);
            Writer.Write(_isFormats);
            Writer.Write(_isDerivedDataset);
            Writer.Write(ID != null);
            if (ID != null)
            {
                Writer.Write(ID.Location);
                Writer.Write(ID.Name);
            }
            Writer.Write(Actions);
            Writer.Write(_variableViewFilter);
            Writer.Write(Delimiter);
            Writer.Write(HasHeader);
        }

        /// <summary>
        /// Reads the dataset, then lets the derived variables and the sort entries find their
        /// variables in it.
        /// </summary>
        public virtual void Read(DataBinaryReader Reader)
        {
            _name = Reader.ReadString();
            _variables = new HashedObservableCollection<Variable>(Reader.ReadMany<Variable>());
            _hiddenVariables = new HashedObservableCollection<Variable>(Reader.ReadMany<Variable>());
            List<SortInfo> sorts = Reader.ReadMany<SortInfo>().ToList();
            _filter = Reader.Read<DataFilter>();
            _isFormats = Reader.ReadBoolean();
            _isDerivedDataset = Reader.ReadBoolean();
            ID = Reader.ReadBoolean() ? new DatasetID(Reader.ReadString(), Reader.ReadString()) : null;
            Actions = Reader.ReadMany<BaseAction>().ToList();
            _variableViewFilter = Reader.ReadString();
            Delimiter = Reader.ReadChar();
            HasHeader = Reader.ReadBoolean();

            foreach (IVariableReferenceHolder holder in this.AllVariables().OfType<IVariableReferenceHolder>().ToList())
            {
                holder.Resolve(this);
            }
            foreach (SortInfo sort in sorts)
            {
                sort.Resolve(this);
            }
            _sortDescriptions = new SortInfoCollection(sorts.Where(s => s.Variable != null));
        }

        #endregion IO

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
