using System;
using System.Collections.Generic;
using System.Linq;

using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.Formats;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// An action which modifies a data format on a variable or all variables in a dataset
    /// </summary>
    public class FormatAction : DataAction, ISerializable
    {
        /// <summary>
        /// Per variable: prior format, contents filter and exclude list, captured by Execute for
        /// Undo.
        /// </summary>
        private Dictionary<Variable, Tuple<DataFormat, string, string[]>> _previousData;

        /// <summary>
        /// The dataset application (if we are applying the format to a dataset)
        /// </summary>
        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// The variable application (if we are only applying it to a variable)
        /// </summary>
        public Variable Variable { get; protected set; }

        /// <summary>
        /// A value indicating if the formats are to be applied or removed
        /// </summary>
        public bool Apply { get; protected set; }

        /// <summary>
        /// The default constructor, sets the data format for the variable
        /// </summary>
        /// <param name="Variable">The variable to modify the data format for</param>
        public FormatAction(Variable Variable)
        {
            this.Variable = Variable;
            Description = "Apply format to " + (Variable == null ? null : Variable.Name);
        }

        /// <summary>
        /// The default constructor, sets the data formats for all variables in the dataset
        /// </summary>
        /// <param name="Dataset">The dataset to modify the data formats for</param>
        /// <param name="Apply">A boolean indicating if the formats are to be applied or removed</param>
        public FormatAction(Dataset Dataset, bool Apply)
        {
            this.Dataset = Dataset;
            Description = "Apply all formats to " + (Dataset == null ? string.Empty : Dataset.Name);

            this.Apply = Apply;
        }

        /// <summary>
        /// Undoes the current action, resets the formats to their original value
        /// </summary>
        public override void Undo()
        {
            // Undo restores every variable recorded by Execute, whether one variable or a whole
            // dataset.
            foreach (var kvPair in _previousData)
            {
                var variable = kvPair.Key;
                variable.DataFormat = kvPair.Value.Item1;
                variable.ContentsFilter = kvPair.Value.Item2;

                // The exclude list is rebuilt only when its count differs; Execute either clears
                // it or leaves it untouched, so a count match means unchanged.
                if (variable.ExcludeFilters.Count != kvPair.Value.Item3.Length)
                {
                    variable.ExcludeFilters.Clear();
                    variable.ExcludeFilters.AddRange(kvPair.Value.Item3);
                }
            }

            // Dropped after use so the snapshot is never reapplied.
            _previousData = null;
        }

        /// <summary>
        /// Executes the action, applies the data format(s) to the applicable variable(s)
        /// </summary>
        public override void Execute()
        {
            _previousData = new Dictionary<Variable, Tuple<DataFormat, string, string[]>>();

            if (Variable != null)
            {
                _previousData.Add(Variable, new Tuple<DataFormat, string, string[]>(Variable.DataFormat, Variable.ContentsFilter, Variable.ExcludeFilters.ToArray()));
                // The single-variable form toggles: a set format is removed, otherwise the
                // applicable format is applied. Apply is ignored here.
                Variable.DataFormat = (Variable.DataFormat == null ? Variable.ApplicableFormat : null);

                // Changing the format invalidates value-based filters, so a non-empty contents
                // filter clears both it and the exclude list.
                if (Variable.ContentsFilter.Equals(string.Empty) == false)
                {
                    Variable.ContentsFilter = string.Empty;
                    if (Variable.ExcludeFilters.Count > 0)
                    {
                        Variable.ExcludeFilters.Clear();
                    }
                }

                if (Manager != null)
                {
                    var dataset = Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).FirstOrDefault(d => d.AllVariables().Contains(Variable));

                    if (dataset != null)
                    {
                        dataset.Changes |= DataChanges.FormatsChanged;
                        DataChange = DataChanges.FormatsChanged;
                    }
                }
            }
            else
            {
                // The dataset form uses Apply instead of toggling, setting every top-level
                // variable the same way.
                foreach (Variable variable in Dataset.Variables)
                {
                    _previousData.Add(variable, new Tuple<DataFormat, string, string[]>(variable.DataFormat, variable.ContentsFilter, variable.ExcludeFilters.ToArray()));
                    variable.DataFormat = (Apply ? variable.ApplicableFormat : null);
                    if (variable.ContentsFilter.Equals(string.Empty) == false)
                    {
                        variable.ContentsFilter = string.Empty;
                        if (variable.ExcludeFilters.Count > 0)
                        {
                            variable.ExcludeFilters.Clear();
                        }
                    }
                }

                Dataset.Changes |= DataChanges.FormatsChanged;
                DataChange = DataChanges.FormatsChanged;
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
                if (Variable != null)
                {
                    return Manager.Project.AllVariables().Contains(Variable);
                }
                else
                {
                    if (Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset) == false)
                    {
                        return false;
                    }

                    else if (_previousData != null)
                    {
                        var set = new HashSet<Variable>(Manager.Project.AllVariables());
                        foreach (var kvPair in _previousData)
                        {
                            if (set.Contains(kvPair.Key) == false)
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the specified data for the object
        /// </summary>
        /// <param name="Writer">The data stream to write to</param>
        public void Write(DataBinaryWriter Writer)
        {
            // Read decides from a null variable whether a dataset name follows, so the name is
            // written only when no variable was set.
            Writer.Write(Variable);
            if (Dataset != null)
            {
                Writer.Write(Dataset.Name);
            }

            Writer.Write(Apply);
        }

        /// <summary>
        /// Populates the object instance with data from the reader
        /// </summary>
        /// <param name="Reader">The data reader to read from</param>
        public void Read(DataBinaryReader Reader)
        {
            // The dataset comes back as a placeholder carrying only its name.
            Variable = Reader.Read<Variable>();
            if (Variable == null)
            {
                Dataset = new Dataset()
                {
                    Name = Reader.ReadString()
                };
            }

            Apply = Reader.ReadBoolean();
        }
    }
}
