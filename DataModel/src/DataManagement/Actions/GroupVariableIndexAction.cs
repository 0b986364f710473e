/*
 * Rotates which inner variable of a group variable is displayed, one step in either direction with
 * wrap-around. Changing the displayed variable also clears that group's row filter and its sort on
 * the dataset. Execute saves whichever filter it cleared so that Undo can put it back. Undo first
 * rotates the opposite way, then restores the saved filter.
 */
using System.Linq;

using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;

namespace DataModel.Data.DataManagement.Actions
{
    public class GroupVariableIndexAction : DataAction
    {
        private string _previousContentFilter;
        private string[] _previousFilters;
        public bool Left { get; protected set; }

        public GroupVariable Variable { get; protected set; }

        public Dataset Dataset { get; protected set; }

        public GroupVariableIndexAction(bool Left, Dataset Dataset, GroupVariable Variable)
        {
            this.Left = Left;
            this.Variable = Variable;
            this.Dataset = Dataset;
        }

        /// <summary>
        /// Undoes the action, shifts the affected variables in the reverse direction
        /// </summary>
        public override void Undo()
        {
            // The reverse rotation runs as a separate instance whose saved state is discarded, so
            // this instance's saved filter is reapplied only after it runs.
            new GroupVariableIndexAction(!Left, Dataset, Variable).Execute();

            if (_previousContentFilter != null)
            {
                Variable.ContentsFilter = _previousContentFilter;
                _previousContentFilter = null;
            }
            else if (_previousFilters != null)
            {
                Variable.ExcludeFilters.AddRange(_previousFilters);
                _previousFilters = null;
            }
        }

        /// <summary>
        /// Executes the action, shifts the affected variables in the original direction
        /// </summary>
        public override void Execute()
        {
            if (Left == true)
            {
                // With 3 inner variables and DisplayIndex 2, (2 + 1) % 3 wraps the index to 0.
                Variable.DisplayIndex = (Variable.DisplayIndex + 1) % Variable.InnerVariables.Count;
            }
            else
            {
                // Stepping back from 0 wraps to the last inner variable, for example index 2 when
                // there are 3.
                if (Variable.DisplayIndex == 0)
                {
                    Variable.DisplayIndex = Variable.InnerVariables.Count - 1;
                }
                else
                {
                    Variable.DisplayIndex--;
                }
            }

            // Only one filter kind is saved. A non-empty contents filter takes precedence, and
            // exclude filters are touched only when no contents filter is set.
            if (Variable.ContentsFilter != string.Empty)
            {
                _previousContentFilter = Variable.ContentsFilter;
                Variable.ContentsFilter = null;
            }
            else if (Variable.ExcludeFilters.Count > 0)
            {
                _previousFilters = Variable.ExcludeFilters.ToArray();
                Variable.ExcludeFilters.Clear();
            }

            // The sort on this group is cleared and not saved, so Undo leaves it unset.
            if (Dataset.SortDescriptions[Variable] != null)
            {
                Dataset.SortDescriptions[Variable] = null;
            }
        }

        /// <summary>
        /// Determines whether this instance contains has valid state
        /// </summary>
        /// <returns>True is valid, otherwise false</returns>
        public override bool IsValid()
        {
            // The action is valid only when it has a manager, the dataset is in the project
            // (visible or hidden), and the group variable belongs to that dataset.
            if (Manager == null)
            {
                return false;
            }

            if (Manager.Project.Datasets.Concat(Manager.Project.HiddenDatasets).Contains(Dataset) == false)
            {
                return false;
            }

            if (Dataset.AllVariables().Contains(Variable) == false)
            {
                return false;
            }

            return true;
        }
    }
}
