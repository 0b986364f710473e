/*
 * Context menu for the project tree offering four actions on the selection: mark datasets as
 * formats, mark them as regular, delete them, or rename one node. Each menu item pairs a
 * can-execute check on Tree.SelectedItems with an action, so the actions rely on Tree being set
 * before the menu is used. The mark actions group one MarkDatasetFormats per selected dataset into
 * a MultiDataAction run by the shared data manager. Rename turns on inline editing and hooks
 * EditPreFinish, whose handler makes the new name unique across the project's datasets.
 */
using CommonWPF.Commands;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement.Actions;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Trees.Nodes.DatafileNodes;
using System;
using System.Linq;
using System.Windows;
using CommonWPF.Converters;
using System.Collections.Generic;
using CommonWPF.Views.Messages;
using CommonWPF;
using DataModel.Extensions;

namespace Data_Viewer.ViewModels.Trees
{
    public class ProjectTreeContextMenu : ContextMenuVM
    {
        //Properties
        public ProjectTreeVM Tree { get; set; }

        //Constructors
        public ProjectTreeContextMenu()
        {
            //Formats
            Items.Add(new MenuItemVM("Mark as formats dataset(s)",
                new DelegateCommand<object>(Parameter => { return Tree.SelectedItems.Count > 0 && Tree.SelectedItems.All(n => n is DatasetNodeVM && !((DatasetNodeVM)n).Dataset.IsFormats); },
                Parameter =>
                {
                    List<DataAction> Actions = new List<DataAction>();
                    // The cast in this loop holds because the can-execute check only enables the
                    // item when every selected node is a DatasetNodeVM.
                    foreach (DatasetNodeVM node in Tree.SelectedItems)
                    {
                        Actions.Add(new MarkDatasetFormats(node.Dataset, true));
                        node.Dataset.Actions.Add(new MarkDatasetFormats(node.Dataset, true));
                    }
                    // The per-dataset actions are wrapped in one MultiDataAction so the data
                    // manager executes them as a single action under one description.
                    MultiDataAction Action = new MultiDataAction(new object(), Actions.ToArray());
                    Action.Description = "Mark as formats dataset(s)";
                    CoreVM.Instance.DataManager.Execute(Action);
                    // Formats are refreshed only after Execute, so the refresh sees the new
                    // IsFormats values.
                    CoreVM.Instance.DataManager.RefreshDataFormats();
                }),
            true));

            //Non formats
            Items.Add(new MenuItemVM("Mark as regular dataset(s)",
                new DelegateCommand<object>(Parameter => { return Tree.SelectedItems.Count > 0 && Tree.SelectedItems.All(n => n is DatasetNodeVM && ((DatasetNodeVM)n).Dataset.IsFormats); },
                Parameter =>
                {
                    List<DataAction> Actions = new List<DataAction>();
                    // Same cast guarantee as the formats item: the can-execute check requires
                    // every selected node to be a dataset node already marked as formats.
                    foreach (DatasetNodeVM node in Tree.SelectedItems)
                    {
                        Actions.Add(new MarkDatasetFormats(node.Dataset, false));
                        node.Dataset.Actions.Add(new MarkDatasetFormats(node.Dataset, false));
                    }
                    MultiDataAction Action = new MultiDataAction(new object(), Actions.ToArray());
                    Action.Description = "Mark as regular dataset(s)";
                    CoreVM.Instance.DataManager.Execute(Action);
                    CoreVM.Instance.DataManager.RefreshDataFormats();
                }),
            true));

            //Delete
            Items.Add(new MenuItemVM("Delete",
                new DelegateCommand<object>(Parameter => { return Tree.SelectedItems.Count > 0 && Tree.SelectedItems.All(n => n is DatasetNodeVM); },
                Parameter =>
                {
                    // Index 0 matches the first button, "Yes", so only that choice deletes.
                    int response = MessageDialog.Show("Confirmation", null, "Are you sure you want to delete the selected datasets?\nAny unsaved changes will be lost.", 1, new string[] { "Yes", "No" });
                    if (response == 0)
                    {
                        foreach (DatasetNodeVM node in Tree.SelectedItems)
                        {
                            CoreVM.Instance.UnloadDataset(node.Dataset);
                        }
                        // ClearInvalid runs once, after every selected dataset has been unloaded.
                        CoreVM.Instance.DataManager.ClearInvalid();
                    }
                }), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/DeleteIcon.png", "Data_Viewer") });

            //Rename
            Items.Add(new MenuItemVM("Rename",
                new DelegateCommand<object>(Parameter => { return Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0] != Tree.HiddenRootNode && Tree.SelectedItems[0] != Tree.VisibleRootNode; },
                Parameter =>
                {
                    // The handler detaches itself when editing finishes, so each rename subscribes
                    // exactly once.
                    Tree.SelectedItems[0].IsEditing = true;
                    Tree.SelectedItems[0].EditPreFinish += ProjectTreeVM_EditPreFinish;
                }), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));
        }

        //Events
        private void ProjectTreeVM_EditPreFinish(object Sender)
        {
            Nodes.NodeVM Node = (Nodes.NodeVM)Sender;
            Node.EditPreFinish -= ProjectTreeVM_EditPreFinish;

            // If the edited name is unchanged, the node keeps it and is not given an adjusted name
            // just because its own name already exists in the project.
            if (Node.Name.Equals(Node.EditingValue))
            {
                return;
            }

            // Both visible and hidden datasets are passed, so a renamed dataset cannot take the
            // name of any dataset in the project, hidden or not.
            Node.EditingValue = DataModel.Extensions.Datasets.GetUniqueName(Tree.Project.Datasets.Concat(Tree.Project.HiddenDatasets), Node.EditingValue);
        }
    }
}
