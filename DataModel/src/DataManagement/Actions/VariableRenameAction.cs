/*
 * Renames a variable as an undoable action. Execute remembers the current name before setting the
 * new one and flags the dataset holding the variable as renamed. Undo restores the remembered name
 * but leaves that flag set. Write and Read carry only the new and old names.
 */
using System.Linq;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// Renames a variable and keeps the previous name for undo.
    /// </summary>
    public class VariableRenameAction : DataAction, ISerializable
    {
        #region Public Fields

        /// <summary>
        /// Set by Execute from the name it replaces, or by Read; Undo assigns it back as the name.
        /// </summary>
        public string _oldName;

        #endregion Public Fields

        #region Public Properties

        public Variable Variable { get; protected set; }
        public string Name { get; protected set; }

        #endregion Public Properties

        #region Constructors

        public VariableRenameAction(Variable Variable, string Name)
        {
            this.Variable = Variable;
            this.Name = Name;
            Description = "Rename variable " + (Variable == null ? null : Variable.Name) + " to " + Name;
        }

        #endregion Constructors

        public override void Execute()
        {
            _oldName = Variable.Name;
            Variable.Name = Name;

            var dataset = Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).FirstOrDefault(d => d.AllVariables().Contains(Variable));
            if (dataset != null)
            {
                dataset.Changes |= DataChanges.Renamed;
            }
            // DataChange is set even when no dataset was found and flagged above.
            DataChange = DataChanges.Renamed;
        }

        public override void Undo()
        {
            Variable.Name = _oldName;
        }

        public override bool IsValid()
        {
            // Valid only while a manager is attached and the project's variables include this one.
            return Manager != null && Manager.Project.AllVariables().Contains(Variable);
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Name);
            Writer.Write(_oldName);
        }

        public void Read(DataBinaryReader Reader)
        {
            Name = Reader.ReadString();
            _oldName = Reader.ReadString();
        }

        #endregion IO
    }
}
