/*
 * Turns a node drag from the derived-variables tree into a list of new SQL variables for a target
 * dataset. The constructor rebuilds each dragged variable against that dataset, stops at the first
 * parse error, and keeps only the variables that have no identical copy already in the dataset.
 */
using Common.SQL;
using CommonWPF.Extensions;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.ViewModels.Trees.EventArguments
{
    public class SQLVariableDragEventArgs
    {
        public NodeDragEventArgs DragArgs;
        public bool IsValid;
        public Dataset Dataset;
        public string Error;
        public List<SQLVariable> SQLVariables;

        /// <summary>
        /// Creates a new SQLVariableDragEventArgs object
        /// </summary>
        /// <param name="DragArgs">Event arguments</param>
        /// <param name="Dataset">New parent dataset</param>
        public SQLVariableDragEventArgs(NodeDragEventArgs DragArgs, Dataset Dataset)
        {
            this.DragArgs = DragArgs;
            this.Dataset = Dataset;

            SQLVariables = new List<SQLVariable>();
            // Any other source tree leaves the list empty, Error null and IsValid false.
            if (DragArgs.SourceTree.DataContext is DerivedVariablesTreeVM)
            {
                IEnumerable<Variable> destVars = Dataset.AllVariables();
                foreach (VariableNodeVM n in DragArgs.Nodes)
                {
                    SQLVariable sourceVar = (SQLVariable)n.Variable;
                    // Building the variable anew from its name and expression parses it against
                    // the target dataset, so references that don't resolve there show up as parser
                    // errors.
                    SQLVariable sqlVar = new SQLVariable(sourceVar.Name, sourceVar.Expression, Dataset);
                    if (sqlVar.Parser.Errors.Count > 0)
                    {
                        Error = string.Format("Cannot move SQL variable '{0}' to dataset '{1}'." + Environment.NewLine + "{2}", sqlVar.Name, Dataset.Name, sqlVar.Parser.Errors[0].Message);
                        // Returning here leaves IsValid false and keeps any variables already
                        // added for earlier nodes.
                        return;
                    }

                    // A variable already present in identical form is skipped rather than added a
                    // second time.
                    SQLVariable existing = destVars.OfType<SQLVariable>().FirstOrDefault(v => v.IsIdentical(sqlVar));
                    if (existing == null)
                    {
                        SQLVariables.Add(sqlVar);
                    }
                }
                
                // A drag made up only of such duplicates adds nothing, so it counts as invalid.
                if (SQLVariables.Count == 0)
                {
                    IsValid = false;
                }
                else
                    IsValid = true;
            }
        }
    }
}
