using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.Formats;
using DataModel.Data.Formats.SASFormats.Defaults;
using Utilities.Collections;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// A column of a dataset: Values[i] is row i. Variables are told apart by reference.
    /// </summary>
    public class Variable : INotifyPropertyChanged, ISerializable
    {
        private string _name;
        private VariableType _type;
        private BulkObservableCollection<VariableContent> _values;
        private DataFormat _dataFormat;
        private DataFormat _applicableFormat;
        private string _contentsFilter = string.Empty;

        #region Constructors

        public Variable()
        {
            _values = new BulkObservableCollection<VariableContent>();
            ExcludeFilters = new BulkObservableCollection<string>();
            Comments = new HashedObservableCollection<VariableComment>();
        }

        public Variable(string Name) : this()
        {
            _name = Name;
        }

        public Variable(string Name, VariableContent[] Values, VariableType Type) : this(Name)
        {
            _values = new BulkObservableCollection<VariableContent>(Values);
            _type = Type;
        }

        #endregion Constructors

        #region Public Properties

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public virtual VariableType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged(nameof(Type)); }
        }

        public virtual BulkObservableCollection<VariableContent> Values
        {
            get { return _values; }
            set { _values = value; OnPropertyChanged(nameof(Values)); }
        }

        /// <summary>
        /// The format applied for display; null shows the raw values.
        /// </summary>
        public virtual DataFormat DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; OnPropertyChanged(nameof(DataFormat)); }
        }

        /// <summary>
        /// The format that could be applied, found by <see cref="UpdateApplicableFormat"/>.
        /// </summary>
        public virtual DataFormat ApplicableFormat
        {
            get { return _applicableFormat; }
            set { _applicableFormat = value; OnPropertyChanged(nameof(ApplicableFormat)); }
        }

        /// <summary>
        /// Rows whose text does not contain this are hidden; never null, empty for none.
        /// </summary>
        public string ContentsFilter
        {
            get { return _contentsFilter; }
            set { _contentsFilter = value ?? string.Empty; OnPropertyChanged(nameof(ContentsFilter)); }
        }

        /// <summary>
        /// Raw value texts whose rows are hidden.
        /// </summary>
        public BulkObservableCollection<string> ExcludeFilters { get; protected set; }

        public HashedObservableCollection<VariableComment> Comments { get; protected set; }

        /// <summary>
        /// While true, no PropertyChanged is raised.
        /// </summary>
        public bool SuppressNotifications { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Finds the format that could apply: a SAS date or time format named by the variable's
        /// FormatName, else the format in Formats of that name (letter case and a leading '$'
        /// ignored), else none.
        /// </summary>
        public virtual void UpdateApplicableFormat(List<DataFormat> Formats)
        {
            SASVariable sasVariable = this as SASVariable;
            if (sasVariable == null || string.IsNullOrEmpty(sasVariable.FormatName))
            {
                ApplicableFormat = null;
                return;
            }

            SASDateTimeFormat dateFormat = new SASDateTimeFormat(sasVariable.FormatName, (short)sasVariable.FormatFieldLength, (short)sasVariable.FormatNumberDecimals);
            if (dateFormat.Validate())
            {
                ApplicableFormat = dateFormat;
                return;
            }

            string name = sasVariable.FormatName.TrimStart('$');
            ApplicableFormat = Formats == null ? null : Formats.FirstOrDefault(f => f.Name != null && string.Equals(f.Name.TrimStart('$'), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the row is to be hidden: its text does not contain the filter, in any letter
        /// case.
        /// </summary>
        public static bool ApplyContentsFilter(string Filter, string Value)
        {
            return (Value ?? string.Empty).IndexOf(Filter ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) < 0;
        }

        /// <summary>
        /// True when the value is one of the excluded ones.
        /// </summary>
        public static bool ApplyExcludeFilters(IEnumerable<string> Filters, string Value)
        {
            return Filters.Contains(Value);
        }

        /// <summary>
        /// A deep copy, of the same type, with copies of the cells.
        /// </summary>
        public virtual Variable Copy()
        {
            Variable copy = (Variable)Activator.CreateInstance(GetType(), true);
            CopyTo(copy);
            return copy;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void CopyTo(Variable Variable)
        {
            Variable._name = _name;
            Variable._type = _type;
            Variable._values = new BulkObservableCollection<VariableContent>(_values.Select(v => v.Copy()));
            Variable._dataFormat = _dataFormat;
            Variable._applicableFormat = _applicableFormat;
            Variable._contentsFilter = _contentsFilter;
            Variable.ExcludeFilters = new BulkObservableCollection<string>(ExcludeFilters);
            Variable.Comments = new HashedObservableCollection<VariableComment>(Comments);
        }

        #endregion Protected Methods

        #region IO

        /// <summary>
        /// Writes the variable's own cells (a group's cells belong to its inner variables).
        /// </summary>
        public virtual void Write(DataBinaryWriter Writer)
        {
            Writer.Write(_name);
            Writer.Write((int)_type);
            Writer.Write(_values.Count);
            foreach (VariableContent content in _values)
            {
                content.Write(Writer);
            }
            Writer.Write(_contentsFilter);
            Writer.Write(ExcludeFilters.ToArray());
            VariableComment.WriteAll(Writer, Comments);
            Writer.Write(_dataFormat);
        }

        public virtual void Read(DataBinaryReader Reader)
        {
            _name = Reader.ReadString();
            _type = (VariableType)Reader.ReadInt32();
            int count = Reader.ReadInt32();
            List<VariableContent> values = new List<VariableContent>(count);
            for (int i = 0; i < count; i++)
            {
                values.Add(VariableContent.Read(Reader));
            }
            _values = new BulkObservableCollection<VariableContent>(values);
            ContentsFilter = Reader.ReadString();
            ExcludeFilters = new BulkObservableCollection<string>(Reader.ReadStringArray());
            Comments = VariableComment.ReadAll(Reader);
            _dataFormat = Reader.Read<DataFormat>();
        }

        #endregion IO

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string PropertyName)
        {
            if (!SuppressNotifications && PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
