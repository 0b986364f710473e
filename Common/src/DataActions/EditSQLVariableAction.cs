using Common.SQL;
using DataModel;
using DataModel.Data;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using SQLProcessing.Expressions;
using System.Linq;

namespace Common.DataActions
{
    /// <summary>
    /// A <see cref="DataAction"/> for editing data file variables.
    /// </summary>
    public class EditSQLVariableAction : DataAction
    {
        #region Members

        /// <summary>
        /// The old name of the variable before the edit.
        /// </summary>
        string _oldName;

        /// <summary>
        /// The old SQL Expression of the variable before the edit.
        /// </summary>
        Expression _oldExpression;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the variable being edited.
        /// </summary>
        public SQLVariable Variable { get; protected set; }

        /// <summary>
        /// Gets the new name of the variable.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the new expression of the variable.
        /// </summary>
        public Expression Expression { get; protected set; }

        /// <summary>
        /// Gets the dataset containing the variable.
        /// </summary>
        public Dataset Dataset { get; protected set; }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initialises a new <see cref="EditSQLVariableAction"/> with the specified parameters.
        /// </summary>
        /// <param name="Dataset">The dataset containing the variable.</param>
        /// <param name="Variable">The variable to edit.</param>
        /// <param name="Name">The new name of the variable.</param>
        /// <param name="Expression">The new expression of the variable.</param>
        public EditSQLVariableAction(Dataset Dataset, SQLVariable Variable, string Name, Expression Expression)
        {
            this.Variable = Variable;
            this.Name = Name;
            this.Expression = Expression;
            this.Dataset = Dataset;
        }
        #endregion

        #region Methods

        /// <inheritdoc />
        public override void Undo()
        {
            // Undo restores the values captured by the last Execute, so it must only run after
            // Execute; before that _oldName and _oldExpression are null.
            if (!Variable.Name.Equals(_oldName))
            {
                Variable.Name = _oldName;
            }

            // Reference comparison, so an equal but distinct expression still counts as a change
            // and triggers a recompute.
            if (Variable.Expression != _oldExpression)
            {
                Variable.Expression = _oldExpression;
                Variable.Update();
            }

            // Any sort applied to the variable is cleared on undo, because its ordering was based
            // on the values the undone edit produced.
            if (Dataset.SortDescriptions[Variable] != null)
            {
                Dataset.SortDescriptions[Variable] = null;
            }
        }

        /// <inheritdoc />
        public override void Execute()
        {
            // The old state is captured on every Execute, so redo after undo snapshots the
            // restored values again.
            _oldName = Variable.Name;
            _oldExpression = Variable.Expression;

            if (!Variable.Name.Equals(Name))
            {
                Variable.Name = Name;
            }

            // Update must follow the expression change so Values are recomputed from the new
            // query; Update is skipped when the same instance is passed.
            if (Variable.Expression != Expression)
            {
                Variable.Expression = Expression;
                Variable.Update();
            }

            // The dataset is only flagged as changed when the action belongs to a manager.
            if (Manager != null)
            {
                Dataset.Changes |= DataChanges.Variable;
            }
        }

        /// <inheritdoc />
        public override bool IsValid()
        {
            // An action with no manager is never valid.
            if (Manager != null)
            {
                // Hidden datasets count too, so variables on datasets not shown to the user can
                // still be edited.
                if (!Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset))
                {
                    return false;
                }

                if (!Dataset.AllVariables().Contains(Variable))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        #endregion
    }
}
