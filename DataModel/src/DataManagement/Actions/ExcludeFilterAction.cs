using System;
using System.Collections.Generic;
using System.Linq;

using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// A action which modifies the exclude filter on a variable
    /// </summary>
    public class ExcludeFilterAction : DataAction, ISerializable
    {
        /// <summary>
        /// Snapshot taken by Execute and consumed by Undo; null outside an executed state, so Undo
        /// before Execute has nothing to restore.
        /// </summary>
        private string[] _previousFilters;
        private string _previousContentsFilter;

        /// <summary>
        /// The variable the filter applies to
        /// </summary>
        public Variable Variable { get; protected set; }

        /// <summary>
        /// The new exclude filters
        /// </summary>
        public string[] Filters { get; protected set; }

        /// <summary>
        /// A boolean indicating if the filters are to be added to the set or removed
        /// </summary>
        public bool Add { get; protected set; }

        /// <summary>
        /// A default constructor which sets the exclude filter on a variable
        /// </summary>
        /// <param name="Variable">The variable </param>
        /// <param name="Add">A boolean indicating if the filters are to be added to the set or removed</param>
        /// <param name="Filters">The new exclude filters</param>
        public ExcludeFilterAction(Variable Variable, bool Add, params string[] Filters)
        {
            this.Variable = Variable;
            this.Filters = Filters;
            this.Add = Add;

            if (Add)
            {
                // When adding, the description reads as "Remove row filter" because excluding a
                // value removes its rows from view.
                if (Filters.Contains("Select All"))
                {
                    Description = "Remove row filter 'Select All' on variable " + (Variable == null ? string.Empty : Variable.Name);

                }
                else
                {
                    // Single quotes in values are doubled so the quoted list in the description
                    // stays unambiguous, e.g. O'Neil becomes 'O''Neil'.
                    Description = "Remove row filter '" + string.Join("', '", Filters.Where(v => v != null).Select(i => i.Replace("'", "''"))) + "' on variable " + (Variable == null ? string.Empty : Variable.Name);
                }
            }
            else
            {
                // If Filters is null the Where call throws, and the catch falls back to the
                // 'Select All' description.
                try
                {
                    Description = "Add row filter '" + string.Join("','", Filters.Where(v => v != null).Select(i => i.Replace("'", "''"))) + "' on variable " + (Variable == null ? string.Empty : Variable.Name);
                }
                catch
                {
                    Description = "Add row filter 'Select All' on variable " + (Variable == null ? string.Empty : Variable.Name);
                }
            }
        }

        /// <summary>
        /// Undoes the current action, resets the excluded values filter
        /// </summary>
        public override void Undo()
        {
            // Restore order mirrors Execute: contents filter first, then the exclude list.
            Variable.ContentsFilter = _previousContentsFilter;

            // Notifications are suppressed so Clear and AddRange raise a single change
            // notification instead of one per item.
            Variable.ExcludeFilters.SuppressNotifications = true;
            Variable.ExcludeFilters.Clear();
            Variable.ExcludeFilters.AddRange(_previousFilters);
            Variable.ExcludeFilters.SuppressNotifications = false;
            Variable.ExcludeFilters.FireChangeNotification();

            // Clearing the snapshot prevents a second Undo from reapplying stale state.
            _previousContentsFilter = null;
            _previousFilters = null;
        }

        /// <summary>
        /// Executes the action, sets the excluded values filter to the values provided
        /// </summary>
        public override void Execute()
        {
            // Both filters are captured before anything changes so Undo restores the exact prior
            // state.
            _previousContentsFilter = Variable.ContentsFilter;
            _previousFilters = Variable.ExcludeFilters.ToArray();
            // Any contents filter is cleared whenever the exclude list is changed, so the two
            // filters are never both active after this step.
            Variable.ContentsFilter = string.Empty;

            if (!Add)
            {
                // A null Filters list when removing means clear every exclude filter.
                if (Filters == null)
                {
                    Variable.ExcludeFilters.Clear();
                }
                else
                {
                    Variable.ExcludeFilters.SuppressNotifications = true;

                    foreach (string filter in Filters)
                    {
                        Variable.ExcludeFilters.Remove(filter);
                    }

                    Variable.ExcludeFilters.SuppressNotifications = false;
                    Variable.ExcludeFilters.FireChangeNotification();
                }
            }
            else
            {
                Variable.ExcludeFilters.AddRange(Filters);
            }

            if (Manager != null)
            {
                // The owning dataset is searched in both visible and hidden datasets so it gets
                // flagged as changed either way.
                var dataset = Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).FirstOrDefault(d => d.AllVariables().Contains(Variable));

                if (dataset != null)
                {
                    dataset.Changes |= DataChanges.ExcludeIncludeFilter;
                    DataChange = DataChanges.ExcludeIncludeFilter;
                }
            }
        }

        /// <summary>
        /// Determines whether this instance contains has valid state
        /// </summary>
        /// <returns>True is valid, otherwise false</returns>
        public override bool IsValid()
        {
            if (Manager != null)
            {
                // The variable must still belong to the project, for example not deleted since the
                // action was recorded.
                if (Manager.Project.AllVariables().Contains(Variable) == false)
                {
                    return false;
                }

                if (Add)
                {
                    return true;
                }
                else
                {
                    // Removing is only valid if every value to remove is currently excluded; a
                    // null list always passes.
                    if (Filters != null)
                    {
                        foreach (var filter in Filters)
                        {
                            if (Variable.ExcludeFilters.Contains(filter) == false)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }

            // Without a manager the action is always treated as invalid.
            return false;
        }

        /// <summary>
        /// Writes the specified data for the object
        /// </summary>
        /// <param name="Writer">The data stream to write to</param>
        public void Write(DataBinaryWriter Writer)
        {
            // Field order here must match Read: variable, filters, then Add flag.
            Writer.Write(Variable);
            Writer.Write(Filters);
            Writer.Write(Add);
        }

        /// <summary>
        /// Populates the object instance with data from the reader
        /// </summary>
        /// <param name="Reader">The data reader to read from</param>
        public void Read(DataBinaryReader Reader)
        {
            Variable = Reader.Read<Variable>();
            Filters = Reader.ReadStringArray();
            Add = Reader.ReadBoolean();
        }
    }
}
