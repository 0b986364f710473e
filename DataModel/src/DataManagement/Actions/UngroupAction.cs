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
    /// An action which ungroups a single group variable into a collection of variables
    /// </summary>
    public class UngroupAction : DataAction, ISerializable
    {
        /// <summary>
        /// Position of the group before removal, so Undo puts it back in the same slot.
        /// </summary>
        private int _groupInd;

        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// The container the group is being removed from
        /// </summary>
        public ObservableCollection<Variable> Container { get; protected set; }

        /// <summary>
        /// The group to be ungrouped
        /// </summary>
        public GroupVariable Group { get; protected set; }

        /// <summary>
        /// The default constructor, ungroups and single group
        /// </summary>
        /// <param name="Dataset">The dataset containing the group</param>
        /// <param name="Container">The container the group is being removed from</param>
        /// <param name="Group">The group to ungroup</param>
        public UngroupAction(Dataset Dataset, ObservableCollection<Variable> Container, GroupVariable Group)
        {
            this.Dataset = Dataset;
            this.Container = Container;
            this.Group = Group;
        }

        /// <summary>
        /// Undoes the current action, reinstates the group variable and removes the grouped variables
        /// </summary>
        public override void Undo()
        {
            // Undo removes the inner variables from wherever they are before reinserting the group
            // at its saved index.
            foreach (Variable variable in Group.InnerVariables)
            {
                Container.Remove(variable);    
            }

            Container.Insert(_groupInd, Group);
        }

        /// <summary>
        /// Redoes the current action, ungroups the group variable
        /// </summary>
        public override void Execute()
        {
            // The index is read before removal since removal shifts later entries.
            _groupInd = Container.IndexOf(Group);
            Container.Remove(Group);

            // Inner variables are appended at the end of the container, not at the group's former
            // position.
            foreach (Variable variable in Group.InnerVariables)
            {
                Container.Add(variable);
            }

            Dataset.Changes |= DataChanges.Ungrouped;
            DataChange = DataChanges.Ungrouped;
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

                // The group must still be found in the visible or hidden variable tree.
                if (Dataset.Variables.FindContainer(Group) == null && Dataset.HiddenVariables.FindContainer(Group) == null)
                {
                    return false;
                }

                return true;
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
            // Read expects the dataset name first, then the group.
            Writer.Write(Group);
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
            Group = Reader.Read<GroupVariable>();
        }
    }
}
