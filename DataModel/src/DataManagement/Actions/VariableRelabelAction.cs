/*
 * Relabels a SAS variable as an undoable action. Execute saves the current label, applies the new
 * one and marks the owning dataset as changed, and Undo puts the saved label back. Only the two
 * labels are written and read, in the same order.
 */
using System.Linq;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// Changes the label of a SAS variable and keeps the previous label for undo.
    /// </summary>
    public class VariableRelabelAction : DataAction, ISerializable
    {
        #region Public Fields

        /// <summary>
        /// Holds the label from before Execute, or the one Read loaded; Undo writes it back, so
        /// Undo relies on Execute having stored it first.
        /// </summary>
        public string _oldLabel;

        #endregion Public Fields

        #region Public Properties

        public SASVariable Variable { get; protected set; }
        public string Label { get; protected set; }

        #endregion Public Properties

        #region Constructors

        public VariableRelabelAction(SASVariable Variable, string Label)
        {
            this.Variable = Variable;
            this.Label = Label;
            Description = "Relabel variable " + (Variable == null ? null : Variable.Name) + " to " + Label;
        }

        #endregion Constructors

        public override void Execute()
        {
            _oldLabel = Variable.Label;
            Variable.Label = Label;

            // Searches visible datasets before hidden ones and takes the first that holds the
            // variable. Manager must be set here, which IsValid checks.
            var dataset = Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).FirstOrDefault(d => d.AllVariables().Contains(Variable));
            if (dataset != null)
            {
                dataset.Changes |= DataChanges.Variable;
            }
            DataChange = DataChanges.Variable;
        }

        public override void Undo()
        {
            Variable.Label = _oldLabel;
        }

        public override bool IsValid()
        {
            return Manager != null && Manager.Project.AllVariables().Contains(Variable);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Label);
            Writer.Write(_oldLabel);
        }

        /// <summary>
        /// Reads in the order Write wrote them: the new label, then the old one.
        /// </summary>
        public void Read(DataBinaryReader Reader)
        {
            Label = Reader.ReadString();
            _oldLabel = Reader.ReadString();
        }

        #endregion IO
    }
}
