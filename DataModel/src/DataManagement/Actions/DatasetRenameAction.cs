/*
 * Renames a dataset as an undoable step. Execute stores the current name in _oldName before
 * assigning the new one, then flags DatasetRenamed. Undo assigns the stored name back.
 * Serialization writes the old name as well, so a read action carries both names.
 */
using System.Linq;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement.Actions
{
    public class DatasetRenameAction : DataAction, ISerializable
    {
        #region Private Fields

        /// <summary>
        /// Filled by Execute; Undo relies on it being set.
        /// </summary>
        public string _oldName;

        #endregion Private Fields

        #region Public Properties

        public Dataset Dataset { get; protected set; }
        public string Name { get; protected set; }

        #endregion Public Properties

        #region Constructors

        public DatasetRenameAction(Dataset Dataset, string Name)
        {
            this.Dataset = Dataset;
            this.Name = Name;

            // With a null Name, adding null leaves just "Dataset rename".
            Description = "Dataset rename" + (Name != null ? " to " + Name : null);
        }

        #endregion Constructors

        public override void Undo()
        {
            Dataset.Name = _oldName;
        }

        public override void Execute()
        {
            _oldName = Dataset.Name;
            Dataset.Name = Name;

            Dataset.Changes |= DataChanges.DatasetRenamed;
            DataChange = DataChanges.DatasetRenamed;
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(Name);
            // Read takes the three strings back in this order: dataset name, new name, old name.
            Writer.Write(_oldName);
        }

        public void Read(DataBinaryReader Reader)
        {
            // The dataset is a new placeholder that carries only the name.
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Name = Reader.ReadString();
            _oldName = Reader.ReadString();
        }

        #endregion IO
    }
}
