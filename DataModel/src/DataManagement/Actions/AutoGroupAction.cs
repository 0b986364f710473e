/*
 * Auto-groups a dataset's top-level variables as an undoable step. Execute snapshots the current
 * Variables into an array, then lets AutoGroup build the groups and flags AutoGroup on the dataset
 * and the action. It then renames each new group to a name unique among all of the dataset's
 * variables. Undo restores the snapshot as one batch with notifications suppressed, then fires a
 * single change notification.
 */
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    public class AutoGroupAction : DataAction, ISerializable
    {
        /// <summary>
        /// Snapshot of the Variables list taken by Execute; Undo consumes it and sets it to null,
        /// so each Undo needs an Execute before it.
        /// </summary>
        private Variable[] _previousLevel;

        public Dataset Dataset { get; protected set; }
        public GroupVariable[] GroupsCreated { get; protected set; }

        /// <summary>
        /// The second parameter is not used.
        /// </summary>
        public AutoGroupAction(Dataset Dataset, object dummy)
        {
            this.Dataset = Dataset;

            Description = "Auto group variables";
        }

        public override void Undo()
        {
            Dataset.Variables.SuppressNotifications = true;
            Dataset.Variables.Clear();
            Dataset.Variables.AddRange(_previousLevel);
            Dataset.Variables.SuppressNotifications = false;
            // One notification after the bulk Clear and AddRange, instead of one per item.
            Dataset.Variables.FireChangeNotification();
            _previousLevel = null;
        }

        public override void Execute()
        {
            _previousLevel = Dataset.Variables.ToArray();
            GroupsCreated = Dataset.Variables.AutoGroup();
            Dataset.Changes |= DataChanges.AutoGroup;
            DataChange = DataChanges.AutoGroup;

            // Make sure all names are unique, starting with the new groups
            var allVariables = Dataset.AllVariables();

            foreach (var newGroup in GroupsCreated)
            {
                // The new groups are renamed against the full variable set taken after grouping,
                // so a group name that clashes with an existing variable is changed.
                newGroup.Name = allVariables.GetUniqueName(newGroup.Name);
            }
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
