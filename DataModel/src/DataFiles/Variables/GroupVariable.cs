/*
 * Shows several variables as one column. Values, DataFormat and ApplicableFormat read and write
 * through to the inner variable at DisplayIndex, and fall back to the group's own storage when
 * that index lies outside the list. Changing InnerVariables or DisplayIndex also raises
 * PropertyChanged for Values, because the shown cells change with them. Copy, Write and Read carry
 * the inner list and the index after the base variable's fields.
 */
using System.Collections.Generic;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.Formats;
using Utilities.Collections;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// A group of variables shown as one column: it shows the values and formats of the inner
    /// variable at DisplayIndex.
    /// </summary>
    public class GroupVariable : Variable
    {
        private HashedObservableCollection<Variable> _innerVariables;
        /// <summary>
        /// The setter does not check this value: a negative or too large index makes Shown null,
        /// and the group then shows its own values and formats; with 3 inner variables, 2 shows the
        /// last one and 3 shows none.
        /// </summary>
        private int _displayIndex;

        public GroupVariable()
        {
            _innerVariables = new HashedObservableCollection<Variable>();
        }

        /// <summary>
        /// Called with no inner variables, it gives an empty group, whose Shown is null until
        /// variables are added.
        /// </summary>
        public GroupVariable(string Name, params Variable[] InnerVariables) : base(Name)
        {
            _innerVariables = new HashedObservableCollection<Variable>(InnerVariables);
        }

        public HashedObservableCollection<Variable> InnerVariables
        {
            get { return _innerVariables; }
            set { _innerVariables = value; OnPropertyChanged(nameof(InnerVariables)); OnPropertyChanged(nameof(Values)); }
        }

        public int DisplayIndex
        {
            get { return _displayIndex; }
            set { _displayIndex = value; OnPropertyChanged(nameof(DisplayIndex)); OnPropertyChanged(nameof(Values)); }
        }

        public override VariableType Type
        {
            get { return VariableType.Group; }
            // The setter ignores any value, and the getter does not use the base type field that
            // Read and CopyTo set, so a group always reports Group.
            set { }
        }

        /// <summary>
        /// The inner variable shown, or null while the group is empty.
        /// </summary>
        private Variable Shown
        {
            get { return _displayIndex >= 0 && _displayIndex < _innerVariables.Count ? _innerVariables[_displayIndex] : null; }
        }

        public override BulkObservableCollection<VariableContent> Values
        {
            get { return Shown == null ? base.Values : Shown.Values; }
            set
            {
                if (Shown == null)
                {
                    base.Values = value;
                }
                else
                {
                    // The inner variable raises its own event, and the next line raises one on the
                    // group so that listeners bound to the group also see the new cells.
                    Shown.Values = value;
                    OnPropertyChanged(nameof(Values));
                }
            }
        }

        public override DataFormat DataFormat
        {
            get { return Shown == null ? base.DataFormat : Shown.DataFormat; }
            set
            {
                if (Shown == null)
                {
                    base.DataFormat = value;
                }
                else
                {
                    Shown.DataFormat = value;
                    OnPropertyChanged(nameof(DataFormat));
                }
            }
        }

        public override DataFormat ApplicableFormat
        {
            get { return Shown == null ? base.ApplicableFormat : Shown.ApplicableFormat; }
            set
            {
                if (Shown == null)
                {
                    base.ApplicableFormat = value;
                }
                else
                {
                    Shown.ApplicableFormat = value;
                }
            }
        }

        /// <summary>
        /// The inner variables find their own formats.
        /// </summary>
        public override void UpdateApplicableFormat(List<DataFormat> Formats)
        {
            // The base method is not called, so the group's own ApplicableFormat keeps its value;
            // reads of ApplicableFormat go to the shown inner variable's result anyway.
            foreach (Variable variable in _innerVariables)
            {
                variable.UpdateApplicableFormat(Formats);
            }
        }

        protected override void CopyTo(Variable Variable)
        {
            base.CopyTo(Variable);

            GroupVariable copy = (GroupVariable)Variable;
            // A new collection filled with Copy results, so adding, removing or editing inner
            // variables in the copy leaves the source group unchanged.
            copy._innerVariables = new HashedObservableCollection<Variable>();
            foreach (Variable inner in _innerVariables)
            {
                copy._innerVariables.Add(inner.Copy());
            }
            copy._displayIndex = _displayIndex;
        }

        public override void Write(DataBinaryWriter Writer)
        {
            // The base fields come first, then the inner list, then the index; Read consumes them
            // in the same order, so both methods must change together.
            base.Write(Writer);
            Writer.Write(_innerVariables);
            Writer.Write(_displayIndex);
        }

        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);
            // Building a new collection replaces the list without raising PropertyChanged, the
            // same way CopyTo does.
            _innerVariables = new HashedObservableCollection<Variable>(Reader.ReadMany<Variable>());
            _displayIndex = Reader.ReadInt32();
        }
    }
}
