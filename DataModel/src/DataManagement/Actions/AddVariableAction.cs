/*
 * Inserts a variable into a variable collection at a chosen index as an undoable step. The
 * collection defaults to the dataset's own Variables list. Execute inserts the variable and flags
 * VariableAdded on both the dataset and the action. Undo removes the variable by reference, so it
 * does not need the index. IsValid requires a manager, a dataset listed in the project's visible
 * or hidden datasets, and a variable found in either the dataset's Variables or its
 * HiddenVariables.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    public class AddVariableAction : DataAction, ISerializable
    {
        #region Public Properties

        public Dataset Dataset { get; protected set; }
        public Variable Variable { get; protected set; }
        public int Index { get; protected set; }
        public ObservableCollection<Variable> Container { get; protected set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// This short form reads Dataset.Variables, so a null dataset throws here rather than later
        /// in Execute.
        /// </summary>
        public AddVariableAction(Dataset Dataset, Variable Variable, int Index) : this(Dataset, Variable,
                                                                                       Dataset.Variables, Index) { }

        public AddVariableAction(Dataset Dataset, Variable Variable, ObservableCollection<Variable> Container, int Index)
        {
            this.Dataset = Dataset;
            this.Variable = Variable;
            this.Index = Index;
            this.Container = Container;

            Description = "Add variable " + (Variable != null ? Variable.Name : "");
        }

        #endregion Constructors

        public override void Undo()
        {
            Container.Remove(Variable);
        }

        public override void Execute()
        {
            // Insert accepts an Index from 0 to Count; with three variables, Index 3 appends and
            // Index 4 throws.
            Container.Insert(Index, Variable);
            // The flag is OR-ed in, so earlier change flags on the dataset are kept.
            Dataset.Changes |= DataChanges.VariableAdded;
            DataChange = DataChanges.VariableAdded;
        }

        public override bool IsValid()
        {
            if(Manager == null)
            {
                return false;
            }

            if(!Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset))
            {
                return false;
            }

            return Dataset.Variables.FindContainer(Variable) != null || Dataset.HiddenVariables.FindContainer(Variable) != null;
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Dataset.Name);
            Writer.Write(Variable);
            Writer.Write(Index);
        }

        public void Read(DataBinaryReader Reader)
        {
            // Only the dataset name comes back, wrapped in a new placeholder Dataset; Container is
            // not serialized and is not restored.
            Dataset = new Dataset() { Name = Reader.ReadString() };
            Variable = Reader.Read<Variable>();
            Index = Reader.ReadInt32();
        }

        #endregion IO
    }
}
