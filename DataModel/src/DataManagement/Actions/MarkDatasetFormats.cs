using System;
using System.Linq;

using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// An action which marks a dataset as formats or as an 'actual' dataset
    /// </summary>
    public class MarkDatasetFormats : DataAction, ISerializable
    {
        /// <summary>
        /// Flag value before Execute, restored by Undo.
        /// </summary>
        private bool _oldIsFormats;

        /// <summary>
        /// The dataset to modify
        /// </summary>
        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// A boolean indicating if the dataset is formats or not
        /// </summary>
        public bool IsFormats { get; protected set; }

        /// <summary>
        /// The default constructor, marks a dataset as formats or not
        /// </summary>
        /// <param name="Dataset">The dataset to modify</param>
        /// <param name="IsFormats">A boolean indicating if the dataset is formats or not</param>
        public MarkDatasetFormats(Dataset Dataset, bool IsFormats)
        {
            this.Dataset = Dataset;
            this.IsFormats = IsFormats;
            // The description is only set if none was set, so any existing description is kept.
            if (string.IsNullOrEmpty(Description))
            {
                Description = "Mark as formats or regular dataset " + (Dataset == null ? string.Empty : Dataset.Name);
            }
        }

        /// <summary>
        /// Undoes the action, reverts the dataset to its original state
        /// </summary>
        public override void Undo()
        {
            Dataset.IsFormats = _oldIsFormats;
        }

        /// <summary>
        /// Executes the action, modifies the state of the dataset
        /// </summary>
        public override void Execute()
        {
            // The old value is kept before overwriting so Undo returns the dataset to its prior
            // kind.
            _oldIsFormats = Dataset.IsFormats;
            Dataset.IsFormats = IsFormats;
            Dataset.Changes |= DataChanges.MarkedDatasetAsFormat;
            DataChange = DataChanges.MarkedDatasetAsFormat;
        }

        /// <summary>
        /// Determines whether this instance contains has valid state
        /// </summary>
        /// <returns>True is valid, otherwise false</returns>
        public override bool IsValid()
        {
            // Dataset must still exist in visible or hidden datasets.
            return Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        /// <summary>
        /// Writes the specified data for the object
        /// </summary>
        /// <param name="Writer">The data stream to write to</param>
        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(IsFormats);
        }

        /// <summary>
        /// Populates the object instance with data from the reader
        /// </summary>
        /// <param name="Reader">The data reader to read from</param>
        public void Read(DataBinaryReader Reader)
        {
            // The dataset is a placeholder holding only the name read from the stream.
            Dataset = new Dataset()
            {
                Name = Reader.ReadString()
            };

            IsFormats = Reader.ReadBoolean();
        }
    }
}
