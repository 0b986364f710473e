/*
 * Moves a dataset as an undoable step, either to another position within one collection or from
 * one collection to another. The constructor chosen sets the mode. The same-collection form stores
 * both indices and uses Move. The cross-collection form leaves the indices at -1, remembers the
 * old position, removes the dataset from Source and appends it to Destination. Execute marks
 * DatasetMoved on the project, so Manager must be set first.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement.Actions
{
    public class DatasetMoveAction : DataAction, ISerializable
    {
        #region Private Fields

        /// <summary>
        /// Position of the dataset in Source before a cross-collection move; same-collection moves
        /// do not use it.
        /// </summary>
        private int _previousIndex;

        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<Dataset> Source { get; protected set; }
        public ObservableCollection<Dataset> Destination { get; protected set; }
        public int OldIndex { get; protected set; }
        public int NewIndex { get; protected set; }
        public Dataset Dataset { get; protected set; }

        #endregion Public Properties

        #region Constructors

        private DatasetMoveAction(Dataset Dataset)
        {
            this.Dataset = Dataset;
            Description = "Move dataset";
        }

        public DatasetMoveAction(Dataset Dataset, ObservableCollection<Dataset> Source, ObservableCollection<Dataset> Destination)
            : this(Dataset)
        {
            this.Source = Source;
            this.Destination = Destination;

            // -1 marks the cross-collection mode; Read relies on this to tell the two modes apart.
            OldIndex = -1;
            NewIndex = -1;
        }

        public DatasetMoveAction(Dataset Dataset, ObservableCollection<Dataset> Container, int OldIndex, int NewIndex)
            : this(Dataset)
        {
            Source = Container;
            Destination = Container;

            this.OldIndex = OldIndex;
            this.NewIndex = NewIndex;
        }

        #endregion Constructors

        public override void Undo()
        {
            // The mode is chosen by comparing the two collection references.
            if (Source == Destination)
            {
                // Reverse move: moving index 0 to 2 in [A,B,C] gives [B,C,A], and Move(2,0)
                // restores [A,B,C].
                Source.Move(NewIndex, OldIndex);
            }
            else
            {
                Destination.Remove(Dataset);
                // Inserting at the saved index puts the dataset back in its old place, ahead of
                // the items that shifted down when it was removed.
                Source.Insert(_previousIndex, Dataset);
            }
        }

        public override void Execute()
        {
            if (Source == Destination)
            {
                Source.Move(OldIndex, NewIndex);
            }
            else
            {
                _previousIndex = Source.IndexOf(Dataset);
                Source.Remove(Dataset);
                Destination.Add(Dataset);
            }

            // The project, not the dataset, is flagged, because the move changes the project's
            // collections.
            Manager.Project.Changes |= DataChanges.DatasetMoved;
            DataChange = DataChanges.DatasetMoved;
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);

            // Writes name-only placeholder copies of each collection instead of the full datasets.
            Writer.Write(new ObservableCollection<Dataset>(Source.Select(d => new Dataset() { Name = d.Name }).ToArray()));
            Writer.Write(new ObservableCollection<Dataset>(Destination.Select(d => new Dataset() { Name = d.Name }).ToArray()));
            
            Writer.Write(OldIndex);
            Writer.Write(NewIndex);
        }

        public void Read(DataBinaryReader Reader)
        {
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Source = new ObservableCollection<Dataset>(Reader.ReadMany<Dataset>());
            Destination = new ObservableCollection<Dataset>(Reader.ReadMany<Dataset>());

            OldIndex = Reader.ReadInt32();
            NewIndex = Reader.ReadInt32();

            // A same-collection move stores real indices; cross-collection moves store -1.
            if (OldIndex != -1)
            {
                // Read builds two separate collections, so for a same-collection move they are
                // made one instance again; otherwise the mode check in Execute and Undo would take
                // the cross-collection path.
                Destination = Source;
            }
        }

        #endregion IO
    }
}
