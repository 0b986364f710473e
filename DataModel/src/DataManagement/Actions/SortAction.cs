using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// Sorts a dataset by a variable, or clears all sorting when no variable is given. Undo puts
    /// the previous sort entries back exactly.
    /// </summary>
    public class SortAction : DataAction, ISerializable
    {
        #region Private Fields

        /// <summary>
        /// True for a header click, whose direction is decided when it runs.
        /// </summary>
        private bool _toggle;
        private SortInfo[] _previousSorts;

        #endregion Private Fields

        #region Public Properties

        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// The variable to sort by; null clears all sorting.
        /// </summary>
        public Variable Variable { get; protected set; }

        /// <summary>
        /// Whether the other variables' sort entries are removed.
        /// </summary>
        public bool Clear { get; protected set; }

        /// <summary>
        /// The direction; for a header click, the one applied by Execute.
        /// </summary>
        public bool Ascending { get; protected set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Clears all sorting.
        /// </summary>
        public SortAction(Dataset Dataset)
        {
            this.Dataset = Dataset;
            Clear = true;
            Description = "Clear all sorting";
        }

        /// <summary>
        /// A header click: an unsorted variable is sorted ascending, a sorted one changes
        /// direction.
        /// </summary>
        public SortAction(Dataset Dataset, Variable Variable, bool Clear) : this(Dataset, Variable, Clear, true)
        {
            _toggle = true;
        }

        public SortAction(Dataset Dataset, Variable Variable, bool Clear, bool Ascending)
        {
            this.Dataset = Dataset;
            this.Variable = Variable;
            this.Clear = Clear;
            this.Ascending = Ascending;
            Description = "Sort by ";
        }

        #endregion Constructors

        public override void Execute()
        {
            SortInfoCollection sorts = Dataset.SortDescriptions;
            _previousSorts = sorts.ToArray();

            if (Variable == null)
            {
                sorts.Clear();
            }
            else
            {
                SortInfo current = sorts[Variable];
                if (_toggle)
                {
                    Ascending = current == null || !current.Ascending;
                }
                if (Clear)
                {
                    foreach (SortInfo other in sorts.Where(s => s.Variable != Variable).ToArray())
                    {
                        sorts.Remove(other);
                    }
                }
                sorts[Variable] = new SortInfo(Variable, Ascending);
                // A header click's direction is known only here, so the description ends here.
                Description = "Sort by " + Variable.Name + (Ascending ? " ascending" : " descending");
            }

            Dataset.Changes |= DataChanges.Dataset;
            DataChange = DataChanges.Dataset;
        }

        public override void Undo()
        {
            Dataset.SortDescriptions.Clear();
            foreach (SortInfo sort in _previousSorts)
            {
                Dataset.SortDescriptions.Add(sort);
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
            Writer.Write(Variable == null ? null : new Variable(Variable.Name));
            Writer.Write(Clear);
            Writer.Write(Ascending);
        }

        public void Read(DataBinaryReader Reader)
        {
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Variable = Reader.Read<Variable>();
            Clear = Reader.ReadBoolean();
            Ascending = Reader.ReadBoolean();
        }

        #endregion IO
    }
}
