using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// An action which groups a collection of variables into a group variable
    /// </summary>
    public class GroupAction : DataAction, ISerializable
    {
        private GroupVariable _group;
        /// <summary>
        /// Maps each grouped variable to its index in the container before grouping, for Undo.
        /// </summary>
        private Dictionary<Variable, int> _previousData;

        /// <summary>
        /// The array of variables to group
        /// </summary>
        public Variable[] Variables { get; protected set; }

        /// <summary>
        /// The container the group is being added to
        /// </summary>
        public ObservableCollection<Variable> Container { get; protected set; }

        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// A default constructor, groups all selected variables
        /// </summary>
        /// <param name="Dataset">The dataset containing the variables</param>
        /// <param name="Container">The container the group is being added to</param>
        /// <param name="Variables">The array of variables to group</param>
        public GroupAction(Dataset Dataset, ObservableCollection<Variable> Container, params Variable[] Variables)
        {
            this.Container = Container;
            this.Variables = Variables;
            Description = "Group variables " + (Variables == null ? null : string.Join(", ", Variables.ToList()));

            this.Dataset = Dataset;
        }

        /// <summary>
        /// Undoes the current action, removes the group variable and adds the variables to it back to the collection
        /// </summary>
        public override void Undo()
        {
            Container.Remove(_group);

            // Reinserting in ascending index order puts each variable back at its original
            // position, e.g. indices 2 then 5.
            foreach (var kvPair in _previousData.OrderBy(kv => kv.Value))
            {
                Container.Insert(kvPair.Value, kvPair.Key);
            }
        }

        /// <summary>
        /// Redoes the current action, re-instantiates the variable
        /// </summary>
        public override void Execute()
        {
            _previousData = new Dictionary<Variable, int>();

            // Indices are recorded before any removal, because removing shifts later items.
            for (int i = 0; i < Variables.Length; i++)
            {
                _previousData.Add(Variables[i], Container.IndexOf(Variables[i]));
            }

            // The group takes the slot of the first listed variable, less one for each grouped
            // variable that stood before it and is removed.
            var index = Container.IndexOf(Variables[0]);
            index -= _previousData.Values.Count(i => i >= 0 && i < index);

            for (int i = 0; i < Variables.Length; i++)
            {
                Container.Remove(Variables[i]);
            }

            // The group is created once and reused on redo, so redo restores the same group object
            // and name.
            if (_group == null)
            {
                _group = new GroupVariable(Container.GetUniqueName("Group"), Variables);
            }

            Container.Insert(index, _group);
            Dataset.Changes |= DataChanges.GroupApplied;
            DataChange = DataChanges.GroupApplied;
        }

        /// <summary>
        /// Determines whether this instance contains has valid state
        /// </summary>
        /// <returns>True is valid, otherwise false</returns>
        public override bool IsValid()
        {
            if (Manager != null)
            {
                if (Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset) == false)
                {
                    return false;
                }

                if (Dataset.Variables.FindContainer(Variables[0]) == null && Dataset.HiddenVariables.FindContainer(Variables[0]) == null)
                {
                    return false;
                }

                // Valid only while the group built by Execute is still in the container.
                return Container.Contains(_group);
            }

            return false;
        }

        /// <summary>
        /// Writes the specified data for the object
        /// </summary>
        /// <param name="Writer">The data stream to write to</param>
        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(Variables);
        }

        /// <summary>
        /// Populates the object instance with data from the reader
        /// </summary>
        /// <param name="Reader">The data reader to read from</param>
        public void Read(DataBinaryReader Reader)
        {
            Dataset = new Dataset()
            {
                Name = Reader.ReadString()
            };

            // Variables are read as a list in the order they were written.
            Variables = new ObservableCollection<Variable>(Reader.ReadMany<Variable>()).ToArray();
        }
    }
}
