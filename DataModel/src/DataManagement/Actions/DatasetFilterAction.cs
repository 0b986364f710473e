/*
 * Replaces a dataset's filter as an undoable step. Execute saves the current filter, assigns the
 * new Value (which may be null) and flags DatasetFiltered. Undo puts the saved filter back.
 * Serialization stores the dataset name and the filter object.
 */
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.Filters;

namespace DataModel.Data.DataManagement.Actions
{
    public class DatasetFilterAction : DataAction, ISerializable
    {
        #region Private Fields

        /// <summary>
        /// Set only by Execute, so an Undo with no Execute before it assigns null.
        /// </summary>
        private DataFilter _previousValue;

        #endregion Private Fields

        #region Public Properties

        public Dataset Dataset { get; protected set; }
        public DataFilter Value { get; protected set; }

        #endregion Public Properties

        #region Constructors

        public DatasetFilterAction(Dataset Dataset, DataFilter Value)
        {
            this.Dataset = Dataset;
            this.Value = Value;

            // The description uses the filter's FullName; a null filter gives "Dataset filter ".
            Description = "Dataset filter " + (Value != null ? Value.FullName : "");
        }

        #endregion Constructors

        public override void Undo()
        {
            Dataset.Filter = _previousValue;
        }

        public override void Execute()
        {
            _previousValue = Dataset.Filter;
            Dataset.Filter = Value;
            Dataset.Changes |= DataChanges.DatasetFiltered;
            DataChange = DataChanges.DatasetFiltered;
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(Value);
        }

        public void Read(DataBinaryReader Reader)
        {
            // Only the name comes back in a placeholder Dataset; the previous filter is not
            // serialized.
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Value = Reader.Read<DataFilter>();
        }

        #endregion IO
    }
}
