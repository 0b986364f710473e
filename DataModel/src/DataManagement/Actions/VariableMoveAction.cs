using System.Collections.ObjectModel;
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// Moves a variable, either to a new index in one list or from one list into another (for
    /// example into the hidden variables). A variable moved into the hidden variables loses its
    /// filters unless <see cref="ClearFiltersOnHide"/> is false.
    /// </summary>
    public class VariableMoveAction : DataAction, ISerializable
    {
        #region Private Fields

        /// <summary>
        /// The filters of the hidden variable, kept for Undo when Execute cleared them.
        /// </summary>
        private string _previousContentsFilter;
        private string[] _previousExcludeFilters;

        #endregion Private Fields

        #region Public Properties

        public Dataset Dataset { get; protected set; }

        /// <summary>
        /// The variable moved between lists; null for a move inside one list.
        /// </summary>
        public Variable Variable { get; protected set; }
        public ObservableCollection<Variable> Source { get; protected set; }
        public ObservableCollection<Variable> Destination { get; protected set; }

        /// <summary>
        /// For a move between lists, the variable's index in Source, known after Execute.
        /// </summary>
        public int OldIndex { get; protected set; }

        /// <summary>
        /// The final index; -1 appends to Destination.
        /// </summary>
        public int NewIndex { get; protected set; }

        public bool ClearFiltersOnHide { get; set; }
        public bool FiltersCleared { get; protected set; }

        #endregion Public Properties

        #region Constructors

        private VariableMoveAction(Dataset Dataset)
        {
            this.Dataset = Dataset;
            ClearFiltersOnHide = true;
        }

        public VariableMoveAction(Dataset Dataset, ObservableCollection<Variable> Container, int OldIndex, int NewIndex)
            : this(Dataset)
        {
            Source = Container;
            Destination = Container;
            this.OldIndex = OldIndex;
            this.NewIndex = NewIndex;
            Description = "Move variable " + Container.ElementAtOrDefault(OldIndex)?.Name + " to position " + (NewIndex + 1);
        }

        public VariableMoveAction(Dataset Dataset, Variable Variable, ObservableCollection<Variable> Source, ObservableCollection<Variable> Destination, int NewIndex)
            : this(Dataset)
        {
            this.Variable = Variable;
            this.Source = Source;
            this.Destination = Destination;
            OldIndex = -1;
            this.NewIndex = NewIndex;
            Description = "Move variable " + (Variable == null ? null : Variable.Name) + (Destination == Dataset.HiddenVariables ? " to hidden variables" : " to visible variables")
                + (NewIndex < 0 ? null : " at position " + (NewIndex + 1));
        }

        #endregion Constructors

        public override void Execute()
        {
            FiltersCleared = false;
            if (Source == Destination)
            {
                Source.Move(OldIndex, NewIndex);
            }
            else
            {
                OldIndex = Source.IndexOf(Variable);
                Source.RemoveAt(OldIndex);
                if (NewIndex < 0)
                {
                    Destination.Add(Variable);
                }
                else
                {
                    Destination.Insert(NewIndex, Variable);
                }

                if (ClearFiltersOnHide && Destination == Dataset.HiddenVariables &&
                    (Variable.ContentsFilter.Length > 0 || Variable.ExcludeFilters.Count > 0))
                {
                    _previousContentsFilter = Variable.ContentsFilter;
                    _previousExcludeFilters = Variable.ExcludeFilters.ToArray();
                    Variable.ContentsFilter = string.Empty;
                    Variable.ExcludeFilters.Clear();
                    FiltersCleared = true;
                }
            }

            Dataset.Changes |= DataChanges.VariableMove;
            DataChange = DataChanges.VariableMove;
        }

        public override void Undo()
        {
            if (Source == Destination)
            {
                Source.Move(NewIndex, OldIndex);
                return;
            }

            Destination.Remove(Variable);
            Source.Insert(OldIndex, Variable);

            if (FiltersCleared)
            {
                Variable.ContentsFilter = _previousContentsFilter;
                Variable.ExcludeFilters.AddRange(_previousExcludeFilters);
            }
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset);
        }

        #region IO

        /// <summary>
        /// Datasets and variables are written as name placeholders, which a replay matches by
        /// name against live ones.
        /// </summary>
        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(Variable == null ? null : new Variable(Variable.Name));
            Writer.Write(Source.Select(v => new Variable(v.Name)).ToArray());
            Writer.Write(OldIndex);
            Writer.Write(NewIndex);
        }

        public void Read(DataBinaryReader Reader)
        {
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Variable = Reader.Read<Variable>();
            Source = new ObservableCollection<Variable>(Reader.ReadMany<Variable>());
            OldIndex = Reader.ReadInt32();
            NewIndex = Reader.ReadInt32();
        }

        #endregion IO
    }
}
