/*
 * Removes every filter from a dataset as an undoable step: each variable's exclude filters and
 * contents filter, plus the dataset-level Filter. Execute records each variable's contents filter
 * and a copy of its exclude list before clearing them, and keeps the previous dataset filter. Undo
 * writes those values back and then drops the saved state. Only variables in Dataset.Variables are
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.Filters;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    public class ClearVariableFiltersAction : DataAction, ISerializable
    {
        /// <summary>
        /// Keyed by variable: Item1 holds the previous ContentsFilter and Item2 a copy of the
        /// previous ExcludeFilters.
        /// </summary>
        private Dictionary<Variable, Tuple<string, string[]>> _oldFilters;
        private DataFilter _prevFilter;

        public Dataset Dataset { get; protected set; }

        public ClearVariableFiltersAction(Dataset Dataset, object dummy)
        {
            this.Dataset = Dataset;

            Description = "Clear all variable filters";
        }

        public override void Undo()
        {
            // Put the old filters back on the variables
            foreach (var variableFilters in _oldFilters)
            {
                variableFilters.Key.ExcludeFilters.SuppressNotifications = true;
                variableFilters.Key.ExcludeFilters.Clear();
                // The saved array is copied back in its original order.
                variableFilters.Key.ExcludeFilters.AddRange(variableFilters.Value.Item2);
                variableFilters.Key.ExcludeFilters.SuppressNotifications = false;

                variableFilters.Key.ContentsFilter = variableFilters.Value.Item1;
            }

            Dataset.Filter = _prevFilter;

            // The saved state is released, so a second Undo without a new Execute would find
            // _oldFilters null.
            _oldFilters = null;
            _prevFilter = null;
        }

        public override void Execute()
        {
            _oldFilters = new Dictionary<Variable, Tuple<string, string[]>>();

            foreach (var variable in Dataset.Variables)
            {
                // ToArray copies the list, so the Clear below does not empty the saved values.
                _oldFilters[variable] = new Tuple<string, string[]>(variable.ContentsFilter, variable.ExcludeFilters.ToArray());

                // Clear
                variable.ExcludeFilters.SuppressNotifications = true;
                variable.ExcludeFilters.Clear();
                variable.ExcludeFilters.SuppressNotifications = false;
                // The contents filter is cleared to an empty string; Undo restores whatever was
                // saved, including null.
                variable.ContentsFilter = String.Empty;
            }

            // The dataset filter is saved before being set to null so Undo can restore it.
            _prevFilter = Dataset.Filter;
            Dataset.Filter = null;
            Dataset.Changes |= DataChanges.VariableFilterCleared;
            DataChange = DataChanges.VariableFilterCleared;
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
        }

        public void Read(DataBinaryReader Reader)
        {
            Dataset = new Dataset() { Name = Reader.ReadString() };
        }

        #endregion IO
    }
}
