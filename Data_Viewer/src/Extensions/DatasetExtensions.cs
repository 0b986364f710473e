using System.Collections.Generic;
using System.Linq;
using CommonWPF.Views.Messages;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using Data_Viewer.ViewModels.Core;

namespace Data_Viewer.Extensions
{
    /// <summary>
    /// Removes or ungroups variables. Dependent derived variables are first replaced by plain text
    /// variables holding their current values.
    /// </summary>
    public static class DatasetExtensions
    {
        /// <summary>
        /// Each variable is expanded to its inner variables. Declining the prompt skips only that
        /// variable, and the rest are still processed.
        /// </summary>
        public static void SafeDelete(this Dataset Dataset, params Variable[] Variables)
        {
            // Deletion of variables may break dependencies of derived variables
            var varsDVs = Dataset.AllVariables().OfType<DerivedVariable>().ToArray();

            // Also check inner variables!
            Variables = Variables.SelectMany(v => v.InnerVariables()).ToArray();

            foreach (var variable in Variables)
            {
                // Get derived variables that have a reference to the variable selected to be deleted
                var relatedVars = varsDVs.Where(dv => dv.References.FirstOrDefault(r => r.Variable == variable) != null).ToArray();
                if (relatedVars.Length > 0)
                {
                    // Ask the user to confirm deletion of the variable plus derived variable(s)
                    string message = relatedVars.Length == 1 ? "Variable {0} depends on variable '{1}'.  Delete anyway?" : "Variables {0} depend on variable {1}.  Delete anyway?";
                    var relatedVarsNames = relatedVars.Select(d => d.Name).ToArray();
                    string relatedVarsNamesString;
                    if (relatedVarsNames.Length > 1)
                    {
                        relatedVarsNamesString = string.Join(", ", relatedVarsNames.Take(relatedVarsNames.Length - 1));
                        relatedVarsNamesString += " and " + relatedVarsNames[relatedVarsNames.Length - 1];
                    }
                    else
                    {
                        relatedVarsNamesString = string.Join(", ", relatedVarsNames);
                    }
                    // Anything but the first button ("Yes") skips this variable.
                    if (MessageDialog.Show("Confirm", null, string.Format(message, relatedVarsNamesString, variable.Name), -1, "Yes", "No") != 0)
                    {
                        continue;
                    }

                    // Convert derived variables into non-derived variables so as to not break everything
                    foreach (var relatedVar in relatedVars)
                    {
                        var varsContainer = Dataset.Variables.FindContainer(relatedVar) ?? Dataset.HiddenVariables.FindContainer(relatedVar);
                        int indexOfRelatedVar = varsContainer.IndexOf(relatedVar);
                        // Inserting before removing keeps the index valid. The replacement keeps
                        // the name and a snapshot of the values, as Text, without references.
                        varsContainer.Insert(indexOfRelatedVar, new Variable(relatedVar.Name, relatedVar.Values.ToArray(), VariableType.Text));
                        varsContainer.RemoveAt(indexOfRelatedVar + 1);
                    }
                    // Converted variables are no longer derived, so a later variable they
                    // referenced finds them no more.
                    varsDVs = varsDVs.Except(relatedVars).ToArray();
                }

                // Looks in nested containers of Variables, then HiddenVariables. Inner variables of
                // a group removed before them have no container and leave with their group.
                var container = Dataset.Variables.FindContainer(variable) ?? Dataset.HiddenVariables.FindContainer(variable);
                container?.Remove(variable);
            }
            // Set even when every deletion was declined.
            Dataset.Changes |= DataModel.Data.DataChanges.Replace | DataModel.Data.DataChanges.VariableMove | DataModel.Data.DataChanges.VariableDelete;
        }

        /// <summary>
        /// One prompt covers all groups. Declining cancels the whole ungroup.
        /// </summary>
        public static void SafeUngroup(this Dataset Dataset, GroupVariable[] Groups)
        {
            // Check for any derived variables related to the groups to be ungrouped
            var vars = Dataset.AllVariables().OfType<DerivedVariable>().ToArray();

            var bases = new HashSet<DerivedVariable>();
            foreach (GroupVariable g in Groups)
            {
                var relatedVars = vars.Where(dv => dv.References.FirstOrDefault(r => r.Variable == g) != null).ToArray();
                if (relatedVars.Length > 0)
                {
                    foreach (var item in relatedVars)
                    {
                        if (!bases.Contains(item))
                            bases.Add(item);
                    }
                }
            }

            if (bases.Count > 0)
            {
                // Names are joined with "," and no space.
                string message = string.Format("Some dependencies of derived variables ({0}) will break after this operation.  Continue anyway?", string.Join(",", bases.Select(dv => dv.Name)));
                if (MessageDialog.Show("Confirm", null, message, -1, "Yes", "No") != 0)
                {
                    return;
                }
                else
                {
                    foreach (DerivedVariable var in bases)
                    {
                        var containingList = Dataset.Variables.FindContainer(var) ?? Dataset.HiddenVariables.FindContainer(var);
                        int index = containingList.IndexOf(var);
                        containingList.Insert(index, new Variable(var.Name, var.Values.ToArray(), VariableType.Text));
                        containingList.RemoveAt(index + 1);
                    }
                }
            }

            // delete the group calling UngroupAction
            MultiDataAction actions = new MultiDataAction(new object(), Groups.Select(g => new UngroupAction(Dataset, Dataset.Variables, g)).ToArray())
            {
                Description = "Ungroup variable(s)"
            };
            CoreVM.Instance.DataManager.Execute(actions);

            // Records new UngroupAction instances, not the ones just executed.
            foreach (GroupVariable var in Groups)
                Dataset.Actions.Add(new UngroupAction(Dataset, Dataset.Variables, var));
        }
    }
}
