/*
 * Tree node for a SAS variable that shows its label after its name. The node is refreshed whenever
 * either of them changes.
 */
using DataModel.Data.DataFiles.Variables;
using Utilities;
using Utilities.Collections;

namespace Data_Viewer.ViewModels.Trees.Nodes.VariableNodes
{
    public class SASVariableNodeVM : VariableNodeVM
    {
        public new DataModel.Data.DataFiles.Variables.SASVariable Variable
        {
            get { return (DataModel.Data.DataFiles.Variables.SASVariable)base.Variable; }
            set { base.Variable = value; }
        }

        public SASVariableNodeVM(DataModel.Data.DataFiles.Variables.SASVariable Variable) : base(Variable)
        {
            UpdateName();
        }

        protected override void Variable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler sets Name to the bare variable name first, so UpdateName must run
            // after it to add the label back.
            base.Variable_PropertyChanged(sender, e);

            if (e.PropertyName.Equals("Name")
                || e.PropertyName.Equals("Label"))
            {
                UpdateName();
            }
        }

        private void UpdateName()
        {
            string Name = this.Variable.Name;
            if (!string.IsNullOrWhiteSpace(this.Variable.Label))
            {
                // For example, name "AGE" with label "Age in years" gives "AGE (Age in years)"; a
                // blank or whitespace-only label leaves "AGE".
                Name += " (" + this.Variable.Label + ")";
            }

            this.Name = Name;
        }
    }
}
