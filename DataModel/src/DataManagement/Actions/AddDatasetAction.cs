/*
 * Adds a dataset to a given observable collection as an undoable step, and removes it again on
 * undo. Execute appends the dataset and reports DatasetAdded as its change. IsValid holds only
 * while the dataset is in the target collection and also in the manager's project datasets or
 * hidden datasets. Serialization writes the whole dataset object rather than only its name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement.Actions
{
    public class AddDatasetAction : DataAction, ISerializable
    {
        #region Public Properties

        public Dataset Dataset { get; private set; }
        public ObservableCollection<Dataset> Container { get; private set; }

        #endregion Public Properties

        #region Constructors

        public AddDatasetAction(Dataset Dataset, ObservableCollection<Dataset> Container)
        {
            this.Dataset = Dataset;
            // A null dataset gives the description "Add dataset " with a trailing space.
            Description = "Add dataset " + (Dataset != null ? Dataset.Name : "");

            this.Container = Container;
        }

        #endregion Constructors

        public override void Undo()
        {
            // Undo removes by reference, so it needs the same Dataset and Container instances that
            // Execute used.
            Container.Remove(Dataset);
        }

        public override void Execute()
        {
            Container.Add(Dataset);
            DataChange = DataChanges.DatasetAdded;
        }

        public override bool IsValid()
        {
            return Container.Contains(Dataset) && Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset);
        }

        public void Read(DataBinaryReader Reader)
        {
            // Only Dataset is read back; Container is not serialized and stays unset.
            Dataset = Reader.Read<Dataset>();
        }

        #endregion IO
    }
}
