/*
 * Builds the right-click menu for the dataset variable tree. Each entry pairs a label and icon
 * with a command whose can-execute lambda inspects Tree.SelectedItems and whose action works on
 * the selected variable nodes, so Tree must be set before the menu is queried. Group, ungroup,
 * move and SQL column edits run through CoreVM.Instance.DataManager.Execute, and group, ungroup
 * and move also append their action to Tree.Dataset.Actions. Renaming is split in two: the command
 * opens inline editing, and an EditPreFinish handler cleans up the typed name before the edit
 * completes.
 */
using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.ViewModels.ContextMenus;
using Data_Viewer.Commands;
using Data_Viewer.Extensions;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows.SQL;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Data_Viewer.ViewModels.Trees {
	public class DatasetTreeContextMenu : ContextMenuVM {

		public DatasetTreeVM Tree { get; set; }

		public DatasetTreeContextMenu() {
			Items.Add(new MenuItemVM("Group", new DelegateCommand<object>((object parameter) => {
				// Enabled for two or more variable nodes that share one parent, which is what lets
				// GroupNodes take the first node's container for all of them.
				return Tree.SelectedItems.Count > 1 &&
				Tree.SelectedItems.All(n => n.Parent == Tree.SelectedItems[0].Parent && n is VariableNodeVM);
			}, GroupNodes), false) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/GroupIconSmall.png", "Data_Viewer") });

			Items.Add(new MenuItemVM("Ungroup", new DelegateCommand<object>((object parameter) => {
				// Requires exactly one selected group node, so the loop in UngroupNodes builds a
				// single action.
				return Tree.SelectedItems.Count == 1 &&
				Tree.SelectedItems.All(n => n is GroupVariableNodeVM);
			}, UngroupNodes), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/UngroupIconSmall.png", "Data_Viewer") });

			Items.Add(null);

			Items.Add(new MenuItemVM("Copy column's name", new DelegateCommand<object>((Object Parameter) => {
				// Both copy commands act on the last item in SelectedItems, not the first; the
				// label copy also requires a SAS variable node.
				return Tree.SelectedItems.Count > 0 &&
				Tree.SelectedItems[Tree.SelectedItems.Count - 1] is VariableNodeVM;
			}, (o) => Clipboard.SetDataObject(((VariableNodeVM)Tree.SelectedItems[Tree.SelectedItems.Count - 1]).Variable.Name)), ImageProvider.GetAbsoluteUrl("Resources/General/CopyIcon.png", "Data_Viewer")));

			Items.Add(new MenuItemVM("Copy column's label", new DelegateCommand<object>((Object Parameter) => {
				return Tree.SelectedItems.Count > 0 &&
				Tree.SelectedItems[Tree.SelectedItems.Count - 1] is SASVariableNodeVM;
			}, (o) => Clipboard.SetDataObject(((SASVariableNodeVM)Tree.SelectedItems[Tree.SelectedItems.Count - 1]).Variable.Label)), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/CopyIcon.png", "Data_Viewer") });

			Items.Add(null);

			//Move to first
			Items.Add(new MenuItemVM("Move variable(s) to first position", new DelegateCommand<object>((Object Parameter) => {
				// Root nodes are excluded, and so is any node whose ancestor is also selected, so
				// every moved variable sits directly in one of the containers being reordered.
				return Tree.SelectedItems.Count >= 1 &&
				!Tree.SelectedItems.Contains(Tree.VisibleRootNode) &&
				!Tree.SelectedItems.Contains(Tree.HiddenRootNode) &&
				!Tree.SelectedItems.Any(n => n.IsDescendantOfAny(Tree.SelectedItems));
			}, (Object Parameter) => {
				// One pass per distinct container, so selections under different parents each move
				// to the top of their own list; ToList builds the container list before any of
				// them changes.
				foreach (ObservableCollection<Variable> container in Tree.SelectedItems.Select(n => Tree.GetContainer(n)).Distinct().ToList()) {
				List<Variable> selected = new List<Variable>();

				// Collected in container order, so each variable's index here is its target
				// position. Example: selecting the variables at 4 and 2 moves the one from 2 to 0
				// and the one from 4 to 1.
				foreach (Variable var in container)
					if (Tree.SelectedItems.Cast<VariableNodeVM>().Select(n => n.Variable).Contains(var))
						selected.Add(var);

				// Scanning left to right, each selected variable moves to an index no later than
				// where it is, so the items not yet visited keep their places. With [A,B,C,D,E]
				// and C, E selected: at i=2 C goes to 0, giving [C,A,B,D,E]; at i=4 E goes to 1,
				// giving [C,E,A,B,D].
				for (int i = 0; i < container.Count; i++) {
					Variable currentVar = container[i];
					if (selected.Contains(currentVar)) {
						VariableMoveAction action = new VariableMoveAction(Tree.Dataset, container, container.IndexOf(currentVar), selected.FindIndex(var => var == currentVar));
						CoreVM.Instance.DataManager.Execute(action);
						Tree.Dataset.Actions.Add(action);
					}
				}
				}
			}), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/arrow_up.png", "Data_Viewer") });

			Items.Add(null);

			Items.Add(new MenuItemVM("Delete", new DelegateCommand<object>((Object Parameter) => {
				// Besides the structural checks, Delete is disabled while the background worker is
				// busy or when the active tab is not a dataset tab.
				return Tree.SelectedItems.Count >= 1 &&
				!Tree.SelectedItems.Contains(Tree.VisibleRootNode) &&
				!Tree.SelectedItems.Contains(Tree.HiddenRootNode) &&
				!Tree.SelectedItems.Any(n => n.IsDescendantOfAny(Tree.SelectedItems)) &&
				CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Waiting &&
				MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM;
			}, (Object Parameter) => {
				// All selected variables go to SafeDelete in one call, and the selection is then
				// cleared so no command keeps pointing at removed nodes.
				Tree.Dataset.SafeDelete(Tree.SelectedItems.Cast<VariableNodeVM>().Select(n => n.Variable).ToArray());
				Tree.SelectedItems.Clear();

				//We remove MoveActions, since we haven't supported deleting of variables in a move,
				//this means if a users delete a moved variable, our references of where the move sit in the list, will turn invalid.
				CoreVM.Instance.DataManager.RemoveWhere((n) => n is VariableMoveAction);
				CoreVM.Instance.DataManager.ClearInvalid();
			}), false) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/DeleteIcon.png", "Data_Viewer") });

			//Rename
			Items.Add(new MenuItemVM("Rename", new DelegateCommand<object>((Object Parameter) => {
				return Tree.SelectedItems.Count == 1 &&
				Tree.SelectedItems[0].CanBeRenamed;
			}, (Object Parameter) => {
				Tree.SelectedItems[0].IsEditing = true;
				// The handler detaches itself when it runs, so repeated renames do not stack
				// subscriptions once each edit finishes.
				Tree.SelectedItems[0].EditPreFinish += DatasetTreeVM_EditPreFinish;
			}), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));

			Items.Add(null);
			Items.Add(new MenuItemVM("Add column", StaticCommands.AddColumnCommand, ImageProvider.GetAbsoluteUrl("Resources/General/AddVariableIcon.png", "Data_Viewer")));
			Items.Add(new MenuItemVM("Edit column", new DelegateCommand<object>((Object Parameter) => {
				// Enabled only when the last selected node holds an SQL variable, which the action
				// relies on when it casts to SQLVariable.
				return Tree.SelectedItems.Count > 0 &&
				Tree.SelectedItems[Tree.SelectedItems.Count - 1] is VariableNodeVM &&
						 ((VariableNodeVM)Tree.SelectedItems[Tree.SelectedItems.Count - 1]).Variable.Type == VariableType.SQLVariable;
			}, (Object Parameter) => {
				Common.SQL.SQLVariable edit = (Common.SQL.SQLVariable)((VariableNodeVM)Tree.SelectedItems[Tree.SelectedItems.Count - 1]).Variable;
				new SQLVariableEditor(edit).Show((Result) => {
					// A null result skips the edit. The name is made unique only if it changed, so
					// keeping the old name never collides with the variable itself.
					if (Result != null) {
						if (!Result.Name.Equals(edit.Name)) {
							Result.Name = Tree.Dataset.Variables.GetUniqueName(Result.Name);
						}
						CoreVM.Instance.DataManager.Execute(
							new Common.DataActions.EditSQLVariableAction(Tree.Dataset, edit, Result.Name, Result.Expression));
					}
				});
			}), ImageProvider.GetAbsoluteUrl("Resources/General/EditVariableIcon.png", "Data_Viewer")));
		}

		protected void GroupNodes(Object Parameter) {
			ObservableCollection<Variable> variables = Tree.GetContainer(Tree.SelectedItems[0]);
			GroupAction act = new GroupAction(Tree.Dataset, variables, Tree.SelectedItems.Cast<VariableNodeVM>().Select(n => n.Variable).ToArray());
			CoreVM.Instance.DataManager.Execute(act);
			Tree.Dataset.Actions.Add(act);
		}

		protected void UngroupNodes(Object Parameter) {
			ObservableCollection<Variable> variables = Tree.GetContainer(Tree.SelectedItems[0]);
			List<UngroupAction> actions = new List<UngroupAction>();
			foreach (GroupVariableNodeVM node in Tree.SelectedItems) {
				GroupVariable group = (GroupVariable)node.Variable;
				UngroupAction action = new UngroupAction(Tree.Dataset, variables, group);
				actions.Add(action);
				Tree.Dataset.Actions.Add(action);
			}
			// Each ungroup is logged in Dataset.Actions separately, but they are executed together
			// as one MultiDataAction under a single description.
			CoreVM.Instance.DataManager.Execute(new MultiDataAction(new object(), actions.ToArray()) { Description = "Ungroup variable(s)" });
		}

		private void DatasetTreeVM_EditPreFinish(object Sender) {
			VariableNodeVM Node = (VariableNodeVM)Sender;
			Node.EditPreFinish -= DatasetTreeVM_EditPreFinish;

			// An unchanged name returns early, leaving the value as typed and the Renamed flag
			// unset.
			if (Node.Name.Equals(Node.EditingValue))
				return;

			// Spaces become underscores before the uniqueness check, so "net sales" is checked as
			// "net_sales".
			Node.EditingValue = Node.EditingValue.Replace(' ', '_');

			//Make it unique!
			Node.EditingValue = DataModel.Extensions.Datasets.AllVariables(Tree.Dataset).GetUniqueName(Node.EditingValue);

			// OR-ing keeps any change flags already set on the dataset.
			Tree.Dataset.Changes |= DataModel.Data.DataChanges.Renamed;
		}
	}
}
