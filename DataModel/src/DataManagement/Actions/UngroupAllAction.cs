using System;
using System.Collections.Generic;
using System.Linq;

using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// An action which ungroups all group variables on a given level
    /// </summary>
    public class UngroupAllAction : DataAction, ISerializable
    {
        /// <summary>
        /// Full top-level variable list before ungrouping, used by Undo to restore order and
        /// groups.
        /// </summary>
        private Variable[] _previousLevel;

        /// <summary>
        /// The dataset the group variables are having ungrouped
        /// </summary>
        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// A default constructor, ungroups all group variables at a given level
        /// </summary>
        /// <param name="Dataset">The dataset the group variables are having ungrouped</param>
        /// <param name="dummy">A overload defining unique parameters</param>
        public UngroupAllAction(Dataset Dataset, object dummy)
        {
            this.Dataset = Dataset;
            Description = "Ungroup all variables";
        }

        /// <summary>
        /// Undoes the current action, restores the original variables (the groups)
        /// </summary>
        public override void Undo()
        {
            // Notifications are suppressed so replacing the whole level raises a single change
            // notification.
            Dataset.Variables.SuppressNotifications = true;
            Dataset.Variables.Clear();
            Dataset.Variables.AddRange(_previousLevel);
            Dataset.Variables.SuppressNotifications = false;
            Dataset.Variables.FireChangeNotification();

            _previousLevel = null;
        }

        /// <summary>
        /// Executes the current action, ungroups all found group variables
        /// </summary>
        public override void Execute()
        {
            // The snapshot is taken before UngroupLevel alters the level in place.
            _previousLevel = Dataset.Variables.ToArray();
            Dataset.Variables.UngroupLevel();
            Dataset.Changes |= DataChanges.UngroupedAll;
            DataChange = DataChanges.UngroupedAll;
        }

        /// <summary>
        /// Determines whether this instance contains has valid state
        /// </summary>
        /// <returns>True is valid, otherwise false</returns>
        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        /// <summary>
        /// Writes the specified data for the object
        /// </summary>
        /// <param name="Writer">The data stream to write to</param>
        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
        }

        /// <summary>
        /// Populates the object instance with data from the reader
        /// </summary>
        /// <param name="Reader">The data reader to read from</param>
        public void Read(DataBinaryReader Reader)
        {
            // Only the dataset name is stored, so the read dataset is a placeholder carrying just
            // that name.
            Dataset = new Dataset()
            {
                Name = Reader.ReadString()
            };
        }
    }
}
