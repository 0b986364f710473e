/*
 * Builds the right-click menu shown on a dataset grid's column headers and carries out each
 * entry's work against that grid's dataset. Each command receives the clicked ColumnHeader and,
 * for most entries, acts on its column's Variable or on the grid's current column selection. Most
 * data changes follow the same two steps: build a DataAction, run it through
 * CoreVM.Instance.DataManager, and append it to the dataset's Actions list. The constructor flag
 * decides whether filtering, moving, renaming, deleting, grouping, derived-column, colouring and
 * comment entries are offered, or only the read-only, format and sort entries. Colour and comment
 * entries also refresh the colours and conversation side panes of the main window.
 */
using CommonWPF;
using CommonWPF.ViewModels.ContextMenus;
using DatasetGrid;
using Common.SQL;
using CommonWPF.Commands;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;
using Data_Viewer.Commands;
using Data_Viewer.Extensions;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.ViewModels.Core;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.DataManagement;
using CommonWPF.Views.Messages;
using Utilities.Collections;
using OxyPlot.Series;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Data_Viewer.Views.Windows.SQL;
using Data_Viewer.Views.Windows;
using Common.DataActions;

namespace Data_Viewer.ViewModels.Grids
{
    /// <summary>
    /// Context menu view model whose Items are fixed once in the constructor; there is no later
    /// rebuild, so entries depend only on the MainWindowDataGrid flag given at creation.
    /// </summary>
    public class HeaderContextMenu : ContextMenuVM
    {
        /// <summary>
        /// Grid this menu operates on; its Dataset, View and SelectedColumns are read at click
        /// time, not captured at construction.
        /// </summary>
        public DataGridVM DataGrid { get; protected set; }

        /// <summary>
        /// MainWindowDataGrid true adds the editing and layout entries; false yields only the
        /// view-only entries (distinct values, properties, statistics, formats, sorting, copy
        /// name).
        /// </summary>
        public HeaderContextMenu(DataGridVM DataGrid, bool MainWindowDataGrid)
        {
            this.DataGrid = DataGrid;
            var items = new List<MenuItemVM>();
			if (MainWindowDataGrid)
			{
				// Filtering is forwarded to the shared static FilterCommand with the column's
				// Variable, and is enabled only while the background worker is Ready.
				items.Add(new MenuItemVM("Filter...", new DelegateCommand<ColumnHeader>((c) => CanExecute(c), (h) => ((DelegateCommand)StaticCommands.FilterCommand).Execute(h.Column.Variable)), ImageProvider.GetAbsoluteUrl("Resources/General/FilterIcon.png", "Data_Viewer")));
			}
            // Uses every selected column when any are selected, otherwise just the clicked column;
            // e.g. with columns A and C selected, right-clicking B still opens distinct values for
            // A and C.
            items.Add(new MenuItemVM("View distinct values", new DelegateCommand<ColumnHeader>((h) => DataGrid.OpenDistinct(DataGrid.SelectedColumns.Count > 0 ? DataGrid.SelectedColumns.ToArray() : new Variable[] { h.Column.Variable })), ImageProvider.GetAbsoluteUrl("Resources/General/viewdistinct.png", "Data_Viewer")));
            items.Add(new MenuItemVM("Column Properties...", new DelegateCommand<ColumnHeader>((h) => OpenVariableProperties_Action(h.Column.Variable)), ImageProvider.GetAbsoluteUrl("Resources/General/ColumnPropertiesIcon.png", "Data_Viewer")));
            items.Add(new MenuItemVM("Summary Statistics...", new DelegateCommand<ColumnHeader>((h) => OpenSummaryStatistics_Action(h.Column.Variable)), ImageProvider.GetAbsoluteUrl("Resources/General/StatisticsIcon.png", "Data_Viewer")));
            // Both entries build the same FormatAction. Only the CanExecute differs: "formatted"
            // is enabled while DataFormat is null, "raw" while it is set. The action is recorded
            // on this grid's dataset.
            items.Add(new MenuItemVM("Formats", true, new MenuItemVM[] { new MenuItemVM("Show formatted values", new DelegateCommand<ColumnHeader>((h) => h.Column.Variable.DataFormat == null, (h) => { FormatAction action = new FormatAction(h.Column.Variable); CoreVM.Instance.DataManager.Execute(action); DataGrid.Dataset.Actions.Add(action); })),  new MenuItemVM("Show raw values", new DelegateCommand<ColumnHeader>((h) => h.Column.Variable.DataFormat != null, (h) => { FormatAction action = new FormatAction(h.Column.Variable); CoreVM.Instance.DataManager.Execute(action); DataGrid.Dataset.Actions.Add(action); })) } ));
            // Replaces the command of the "Formats" parent item just added; its execute does
            // nothing and its CanExecute is true only when the variable has an ApplicableFormat.
            items[items.Count - 1].Command = new DelegateCommand<ColumnHeader>((h) => h.Column.Variable.ApplicableFormat != null, (h) => { }); // Needed to initialize the correct submenu IsEnabled value at launch
            // A null entry marks a break between groups of menu entries; the same pattern repeats
            // below.
            items.Add(null);
			// The two sort entries differ only in the fourth SortAction argument, true for
			// ascending and false for descending; both are disabled while the worker is busy.
			items.Add(new MenuItemVM("Sort ascending", new DelegateCommand<ColumnHeader>((h) => CanExecute(h), (h) => { SortAction action = new SortAction(DataGrid.Dataset, h.Column.Variable, false, true); CoreVM.Instance.DataManager.Execute(action); DataGrid.Dataset.Actions.Add(action); }), ImageProvider.GetAbsoluteUrl("/Resources/General/SortAscendingIcon.png", "Data_Viewer")));
			items.Add(new MenuItemVM("Sort descending", new DelegateCommand<ColumnHeader>((h) => CanExecute(h), (h) => { SortAction action = new SortAction(DataGrid.Dataset, h.Column.Variable, false, false); CoreVM.Instance.DataManager.Execute(action); DataGrid.Dataset.Actions.Add(action); }), ImageProvider.GetAbsoluteUrl("/Resources/General/SortDescendingIcon.png", "Data_Viewer")));
			// Informational entry only: its CanExecute is always false and it has no execute
			// delegate, so it is never runnable.
			items.Add(new MenuItemVM("Tip: right CTRL + click to sort multiple columns", new DelegateCommand<ColumnHeader>((h) => false, null), ImageProvider.GetAbsoluteUrl("Resources/General/info_16.png", "Data_Viewer")));
			// A SortAction built from the dataset alone is the clear-all-sorting form.
			items.Add(new MenuItemVM("Clear all sorting", new DelegateCommand<ColumnHeader>((h) => CanExecute(h), (h) => { SortAction action = new SortAction(DataGrid.Dataset); CoreVM.Instance.DataManager.Execute(action); DataGrid.Dataset.Actions.Add(action); }), ImageProvider.GetAbsoluteUrl("Resources/General/ClearSortingIcon.png", "Data_Viewer")));

			items.Add(null);
            if (MainWindowDataGrid)
            {
                // Receives the grid's selection collection so MoveVariablesAction can choose
                // between moving the single clicked column or the whole selection.
                items.Add(new MenuItemVM("Move variable to first position", new DelegateCommand<ColumnHeader>((h) => MoveVariablesAction(h.Column, DataGrid.SelectedColumns)), ImageProvider.GetAbsoluteUrl("Resources/General/arrow_left.png", "Data_Viewer")));
                items.Add(null);
            }
			items.Add(new MenuItemVM("Copy column's name", new DelegateCommand<ColumnHeader>((h) => Clipboard.SetDataObject(h.Column.Variable.Name)), ImageProvider.GetAbsoluteUrl("Resources/General/CopyIcon.png", "Data_Viewer")));
			if (MainWindowDataGrid)
			{
				items.Add(new MenuItemVM("Rename", new DelegateCommand<ColumnHeader>((h) => RenameAction(h.Column)), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));
				// Enabled only for SASVariable columns, because RelabelAction casts the variable
				// to SASVariable to read and change its Label.
				items.Add(new MenuItemVM("Relabel", new DelegateCommand<ColumnHeader>((h) => h.Column.Variable is SASVariable, (h) => RelabelAction(h.Column)), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer"), true));
				items.Add(new MenuItemVM("Delete", new DelegateCommand<ColumnHeader>((h) => CanExecute(h), (h) => DeleteAction(h.Column)), ImageProvider.GetAbsoluteUrl("Resources/General/DeleteIcon.png", "Data_Viewer")));

				items.Add(null);

				items.Add(new MenuItemVM("Hide", new DelegateCommand<ColumnHeader>((h) => HideColumns_Action(h.Column)), ImageProvider.GetAbsoluteUrl("Resources/General/hideicon.png", "Data_Viewer")));
				// Group needs at least one selected column, since Group_Action groups the
				// selection and ignores the clicked column.
				items.Add(new MenuItemVM("Group", new DelegateCommand<ColumnHeader>((h) => DataGrid.SelectedColumns.Count > 0, (h) => Group_Action(h.Column)), ImageProvider.GetAbsoluteUrl("Resources/General/GroupIconSmall.png", "Data_Viewer")));
				items.Add(new MenuItemVM("Ungroup", new DelegateCommand<ColumnHeader>((h) => CanUngroup_Action(h.Column), (h) => Ungroup_Action(h.Column)), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/UngroupIconSmall.png", "Data_Viewer") });
				// Only Transformation-type columns can be edited; EditVariable_Action then treats
				// the variable as an SQLVariable.
				items.Add(new MenuItemVM("Edit Column", new DelegateCommand<ColumnHeader>((h) => h.Column.Variable.Type == VariableType.Transformation, (h) => EditVariable_Action(h.Column)), true) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/EditVariableIcon.png", "Data_Viewer") });
				// The insertion index is the clicked column's position in the visible Variables
				// list; CanExecute is passed null because CanExecute ignores its argument.
				items.Add(new MenuItemVM("Add Column", new DelegateCommand<ColumnHeader>((h) => CanExecute(null), (h) => AddVariable_Action(h.Column, DataGrid.Dataset.Variables.IndexOf(h.Column.Variable))), false) { Icon = ImageProvider.GetAbsoluteUrl("Resources/General/AddVariableIcon.png", "Data_Viewer") });

				items.Add(null);
				items.Add(new MenuItemVM("Color Column", new DelegateCommand<ColumnHeader>((h) => ColorColumnAction(h)), ImageProvider.GetAbsoluteUrl("Resources/General/Flag.png", "Data_Viewer")));
				items.Add(new MenuItemVM("Clear Column Color", new DelegateCommand<ColumnHeader>((h) => ClearColumnColorAction(h)), ImageProvider.GetAbsoluteUrl("Resources/General/unflag.png", "Data_Viewer")));
				items.Add(new MenuItemVM("New Comment", new DelegateCommand<ColumnHeader>((h) => AddCommentAction(h)), ImageProvider.GetAbsoluteUrl("Resources/General/comment.png", "Data_Viewer")));
			}

			// Items is assigned once, after the whole list is built, so the menu sees one complete
			// collection.
			Items = new ObservableCollection<MenuItemVM>(items);
        }

        /// <summary>
        /// The target is not inspected; the result depends only on whether the shared worker is in
        /// the Ready state, so every entry using it is greyed out during background work.
        /// </summary>
        private bool CanExecute(DependencyObject target)
        {
            return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Ready;
        }

        /// <summary>
        /// Attaches the conversation-pane refresh callback only if none is set, so opening the
        /// comment editor repeatedly does not replace an existing callback, then shows the header's
        /// comment editor.
        /// </summary>
        private void AddCommentAction(ColumnHeader header)
        {
            if (header.PostedComment is null)
                header.PostedComment = UpdateConversationExplorer;
            header.IsCommentsVisible = true;
        }

        /// <summary>
        /// Reloads comments in the main window's conversation pane so a comment posted on a header
        /// appears there.
        /// </summary>
        private static void UpdateConversationExplorer()
        {
            var explorer = MainWindowVM.Instance.MainConversationPaneVM.InnerDataContext;
			explorer.GetComments();
        }

        /// <summary>
        /// Opens the colour picker popup anchored to the column's first visible cell; with no
        /// visible cells nothing happens, because the popup belongs to a Cell.
        /// </summary>
        private void ColorColumnAction(ColumnHeader header)
        {
            Cell firstCell = header.Column.VisibleCells.FirstOrDefault();
            if (firstCell == null) return;

            firstCell.InitializeColorsPopup(PlacementMode.Right);
            firstCell.ColorsPopup.IsOpen = true;

            // The colour is applied only when the popup closes, using the colour the picker left
            // on that first cell.
            firstCell.ColorsPopup.Closed += (sender, args) => { ColorsPopup_Closed(firstCell, header.Column.Variable, sender, args); };

        }

        /// <summary>
        /// Paints every stored value of the variable, not just the visible ones, with the chosen
        /// colour, then saves that colour as the ribbon's default in user settings and refreshes
        /// the colours pane and the grid view.
        /// </summary>
        private void ColorsPopup_Closed(Cell selectedCell, Variable variable, object sender, EventArgs e)
        {
            for (int i = 0; i < variable.Values.Count; i++)
            {
                VariableContent content = variable.Values[i];
                content.Color = selectedCell.Color;
            }
            MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
            // Settings store the brush as a string via ToString, and Save persists it so the
            // default colour survives a restart.
            Properties.Settings.Default.DefaultColor = MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
            Properties.Settings.Default.Save();
            UpdateColorsExplorer();
            DataGrid.View.Refresh();
        }

        /// <summary>
        /// Resets every value of the column to the transparent colour, which is how "no colour" is
        /// represented, then refreshes the colours pane and the view; the saved default colour is
        /// left unchanged.
        /// </summary>
        private void ClearColumnColorAction(ColumnHeader header)
        {
            Variable variable = header.Column.Variable;

            for (int i = 0; i < variable.Values.Count; i++)
            {
                VariableContent content = variable.Values[i];
                content.Color = Brushes.Transparent.Color;
            }
            UpdateColorsExplorer();
            DataGrid.View.Refresh();
        }

        /// <summary>
        /// A null argument is passed to GetColors when asking the colours pane to reload.
        /// </summary>
        private static void UpdateColorsExplorer()
        {
            var explorer = MainWindowVM.Instance.MainColorsPaneVM.InnerDataContext;
            explorer.GetColors(null);
        }

        /// <summary>
        /// Shows the properties window modally, owned by the main window, so this call blocks until
        /// it closes.
        /// </summary>
        private void OpenVariableProperties_Action(Variable Variable)
        {
            Views.Windows.VariableWindow window = new Views.Windows.VariableWindow(Variable, DataGrid);
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void OpenSummaryStatistics_Action(Variable Variable)
        {
            // The summary is computed from the view's values for this variable
            // (DataGrid.View[Variable]) before any prompt, so the work happens even if the user
            // then cancels.
            DataModel.Data.Analysis.NumericDataSummary analysis = new DataModel.Data.Analysis.NumericDataSummary(DataGrid.View[Variable]);

            // Full access means a premium expiration later than now, or a build that is not the
            // commercial version; only otherwise is the notice shown.
            bool hasPaid = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;
            bool continueExecution = true;
            if (!hasPaid)
            {
                // The notice runs through the dispatcher's Invoke so it is shown on the UI thread
                // and finishes before continueExecution is read below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    // The returned number is the chosen button's position: 0 opens the pricing
                    // page and stops, 1 continues, 2 cancels.
                    int Result = MessageDialog.Show("Info", null, "The free version of Datasly will show a text overlay on your plot.", "Learn more", "Continue", "Cancel");
                    if (Result == 0)
                    {
                        Process.Start("https://vendor.example/pricing");
                        continueExecution = false;
                    }
                    if (Result == 1)
                    {

                    }
                    if (Result == 2)
                    {
                        continueExecution = false;
                    }
                }));
            }

            if (!continueExecution) return;

            NumericDataSummaryWindow window = new NumericDataSummaryWindow(Variable, analysis);

            // Jumps to the grid cell holding a clicked plot point: column index from the dataset's
            // Variables, row index from the first matching value in the view's array for that
            // variable.
            window.InspectValuesCommand = new DelegateCommand<ScatterPoint>((Point) =>
            {
                int columnIndex = DataGrid.Dataset.Variables.IndexOf(Variable);
                // Array.IndexOf compares with Equals, so a boxed numeric value matches only the
                // same type and value; if that fails the search is retried with the value's string
                // form, for columns whose view values are text.
                int rowIndex = Array.IndexOf(DataGrid.View[Variable], Point.Value);
                if (rowIndex == -1)
                {
                    rowIndex = Array.IndexOf(DataGrid.View[Variable], Point.Value.ToString());
                }
                DataGrid.View.Grid.BringColumnIntoView(columnIndex);
                DataGrid.View.Grid.BringRowIntoView(rowIndex);
                DataGrid.SelectedCells.Clear();
                // Clears the previous selection so only the inspected cell is selected, then
                // brings the main window to the front.
                DataGrid.SelectedCells.Add(new CellInfo(columnIndex, rowIndex));
                Application.Current.MainWindow.Activate();



            });

            // Filters the grid to rows whose value for this variable equals the point's value; the
            // false argument means keep rather than exclude.
            window.FilterKeepValuesCommand = new DelegateCommand<ScatterPoint>((Point) =>
            {
                Dictionary<Variable, HashSet<object>> items = new Dictionary<Variable, HashSet<object>>();
                items.Add(Variable, new HashSet<object> { Point.Value });

                DataGrid.AddValueFilter(items, false);
            });
            // Same one-value filter map as above, but the true argument excludes matching rows
            // instead.
            window.FilterExcludeValuesCommand = new DelegateCommand<ScatterPoint>((Point) =>
            {
                Dictionary<Variable, HashSet<object>> items = new Dictionary<Variable, HashSet<object>>();
                items.Add(Variable, new HashSet<object> { Point.Value });

                DataGrid.AddValueFilter(items, true);
            });

            window.Owner = Application.Current.MainWindow;
            // Show rather than ShowDialog, so the statistics window stays open beside the grid and
            // its commands can act on it repeatedly.
            window.Show();
        }

        /// <summary>
        /// Hides the selection if there is one, otherwise the clicked column, by moving each
        /// variable from Variables to HiddenVariables with target index -1.
        /// </summary>
        private void HideColumns_Action(Column Column)
        {
            Variable[] variables;
            if (DataGrid.SelectedColumns.Count == 0)
            {
                variables = new Variable[] { Column.Variable };
            }
            else
            {
                variables = DataGrid.SelectedColumns.ToArray();
            }

            List<DataAction> actions = new List<DataAction>();
            foreach (Variable Variable in variables)
            {
                VariableMoveAction action = new VariableMoveAction(DataGrid.Dataset, Variable, DataGrid.Dataset.Variables, DataGrid.Dataset.HiddenVariables, -1);
                actions.Add(action);
                // Each single move is recorded in the dataset's history one by one, while
                // execution below happens once as a grouped action.
                DataGrid.Dataset.Actions.Add(action);
            }

            // Wrapping the moves in one MultiDataAction lets the data manager run them as a single
            // "Hide column(s)" step.
            MultiDataAction multiAction = new MultiDataAction(new object(), actions.ToArray()) { Description = "Hide column(s)" };

            CoreVM.Instance.DataManager.Execute(multiAction);


        }

        private void Group_Action(Column Column)
        {
            // Groups exactly the selected columns within the top-level Variables list; the clicked
            // column only matters if it is selected.
            GroupAction action = new GroupAction(DataGrid.Dataset, DataGrid.Dataset.Variables, DataGrid.SelectedColumns.ToArray());
            CoreVM.Instance.DataManager.Execute(action);
            DataGrid.Dataset.Actions.Add(action);



        }

        /// <summary>
        /// With more than one column selected, every selected one must be a group; with zero or
        /// one, only the clicked column is checked. E.g. selecting a group and a plain column
        /// disables Ungroup.
        /// </summary>
        private bool CanUngroup_Action(Column Column)
        {
            if (DataGrid.SelectedColumns.Count > 1)
            {
                return DataGrid.SelectedColumns.All(v => v.Type == VariableType.Group);
            }
            return Column.Variable.Type == VariableType.Group;
        }

        private void Ungroup_Action(Column Column)
        {
            List<Variable> variables = new List<Variable>();
            if (DataGrid.SelectedColumns.Count > 1)
            {
                variables.AddRange(DataGrid.SelectedColumns);
            }
            else
            {
                variables.Add(Column.Variable);
            }
            // The Cast relies on CanUngroup_Action having confirmed that every variable is of
            // Group type; a non-group variable would make the cast throw.
            DataGrid.Dataset.SafeUngroup(variables.Cast<GroupVariable>().ToArray());
        }

        private void EditVariable_Action(Column Column)
        {
            // Direct cast, so a Transformation column that is not an SQLVariable would throw here.
            SQLVariable edit = (SQLVariable)Column.Variable;
            // The editor returns its result through the callback; a null Result means the edit was
            // cancelled and nothing changes.
            new SQLVariableEditor(edit).Show((Result) =>
            {
                if (Result != null)
                {
                    if (!Result.Name.Equals(edit.Name))
                    {
                        // A changed name is made unique among the dataset's visible Variables;
                        // e.g. renaming to "Age" when "Age" exists yields a different unique name,
                        // as GetUniqueName chooses.
                        Result.Name = DataGrid.Dataset.Variables.GetUniqueName(Result.Name);
                    }
                    CoreVM.Instance.DataManager.Execute(new EditSQLVariableAction(DataGrid.Dataset, edit, Result.Name, Result.Expression));
                    // After the action applies the new name and expression, Update is called on
                    // the variable.
                    edit.Update();
                }
            });
        }
        /// <summary>
        /// Adds a variable between the specified indexes
        /// </summary>
        /// <param name="Column">Source column to add variable</param>
        /// <param name="Index">Index of source column</param>
        private void AddVariable_Action(Column Column, int Index)
        {
            // All variables, hidden ones included, are checked so an existing hidden derived
            // column still counts toward the free-version limit.
            List<Variable> AllVariables = DataGrid.Dataset.AllVariables().ToList();

            bool hasPaid = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;
            bool continueExecution = true;
            // continueExec decides whether the second notice is shown, and continueExecution
            // whether the editor opens at all.
            bool continueExec = true;
            if (!hasPaid)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // When a Transformation column already exists: "Learn more" (0) opens pricing
                    // and stops; "Cancel" (1) stops. Both skip the second notice.
                    if (AllVariables.Any(v => v.Type == VariableType.Transformation))
                    {
                        int result = MessageDialog.Show("Info", null, "You've reached your limit of derived columns in the free version of Datasly. You can purchase the Edit module to lift this limit.", "Learn more", "Cancel");
                        if (result == 0)
                        {
                            Process.Start("https://vendor.example/pricing");
                            continueExec = false;
                            continueExecution = false;
                        }
                        if (result == 1)
                        {
                            continueExec = false;
                            continueExecution = false;
                        }
                    }
                    if (continueExec)
                    {
                        // Reached when no derived column exists yet: 0 opens pricing and stops, 1
                        // continues to the editor, 2 cancels.
                        int Result = MessageDialog.Show("Info", null, "The free version of Datasly allows to create only one derived column. You can purchase the Edit module to lift this limit.", "Learn more", "Continue", "Cancel");
                        if (Result == 0)
                        {
                            Process.Start("https://vendor.example/pricing");
                            continueExecution = false;
                        }
                        if (Result == 1)
                        {

                        }
                        if (Result == 2)
                        {
                            continueExecution = false;
                        }
                    }
                }));
            }

            if (!continueExecution) return;



            // The editor starts with a unique name based on "Derived" and sees only this grid's
            // dataset as a source.
            new SQLVariableEditor(DataGrid.Dataset.Variables.GetUniqueName("Derived"), new Dataset[] { DataGrid.Dataset }).Show((Result) =>
            {
                if (Result != null)
                {
                    // The returned name is made unique again, because the user may have typed a
                    // name already in use.
                    Result.Name = DataGrid.Dataset.Variables.GetUniqueName(Result.Name);
                    // If the clicked column is a group, the new variable goes to position 0 inside
                    // the group's InnerVariables; otherwise it is inserted at the clicked column's
                    // index in the top-level list.
                    if (Column.Variable is GroupVariable grp)
                    {
                        AddVariableAction action = new AddVariableAction(DataGrid.Dataset, Result, grp.InnerVariables, 0);
                        CoreVM.Instance.DataManager.Execute(action);
                        DataGrid.Dataset.Actions.Add(action);
                    }
                    else
                    {
                        AddVariableAction action = new AddVariableAction(DataGrid.Dataset, Result, Index);
                        CoreVM.Instance.DataManager.Execute(action);
                        DataGrid.Dataset.Actions.Add(action);
                    }
                }
            });
        }

        private void RenameAction(Column Column)
        {

            // An empty or cancelled prompt, or an unchanged name, leaves the column as it was.
            string s = MessageDialog.ShowPrompt("Rename", null, "Enter new name for column", Column.Variable.Name);
            if (!string.IsNullOrEmpty(s) && !Column.Variable.Name.Equals(s))
            {
                // Uniqueness is checked against all variables, hidden ones included, unlike the
                // edit path that uses only visible Variables.
                s = DataGrid.Dataset.AllVariables().GetUniqueName(s);
                VariableRenameAction action = new VariableRenameAction(Column.Variable, s);
                // The rename is recorded on the dataset of the main window's selected tab, not
                // through this menu's DataGrid field.
                CoreVM.Instance.DataManager.Execute(action);
                (MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM).DataGridVM.Dataset.Actions.Add(action);


            }
        }

        private void RelabelAction(Column Column)
        {
            // Safe cast, because the Relabel entry is enabled only for SASVariable columns.
            SASVariable sAScolumn = (SASVariable)Column.Variable;
            string s = MessageDialog.ShowPrompt("Relabel", null, "Enter new label for column", sAScolumn.Label);
            // Skips empty input and an unchanged label; labels are not made unique, unlike names.
            if (!string.IsNullOrEmpty(s) && !sAScolumn.Label.Equals(s))
            {
                VariableRelabelAction action = new VariableRelabelAction(sAScolumn, s);
                CoreVM.Instance.DataManager.Execute(action);
                (MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM).DataGridVM.Dataset.Actions.Add(action);

            }
        }

        /// <summary>
        /// Deletes only the clicked column, even when others are selected.
        /// </summary>
        private void DeleteAction(Column Column)
        {
            DataGrid.Dataset.SafeDelete(new Variable[] { Column.Variable });
            // After the delete, every VariableMoveAction is removed from the data manager, and
            // ClearInvalid then drops any remaining actions that no longer apply.
            CoreVM.Instance.DataManager.RemoveWhere(a => a is VariableMoveAction);
            CoreVM.Instance.DataManager.ClearInvalid();


        }

        /// <summary>
        /// With no selection, moves the clicked column to index 0. With a selection, moves the
        /// selected columns to the front while keeping their current relative order.
        /// </summary>
        private void MoveVariablesAction(Column SelectedColumn, HashedObservableCollection<Variable> SelectedColumns)
        {
            if (SelectedColumns.Count == 0 && SelectedColumn != null)
            {
                Variable var = SelectedColumn.Variable;
                VariableMoveAction action = new VariableMoveAction(DataGrid.Dataset, DataGrid.Dataset.Variables, DataGrid.Dataset.Variables.IndexOf(var), 0);
                CoreVM.Instance.DataManager.Execute(action);
                DataGrid.Dataset.Actions.Add(action);
            }
            else if (SelectedColumns.Count > 0)
            {

                List<Variable> insertionList = new List<Variable>();


                // insertionList lists the selected variables in dataset order, not the order they
                // were selected, and gives each its target index.
                foreach (Variable var in DataGrid.Dataset.Variables.ToList())
                {
                    if (SelectedColumns.Contains(var))
                    {
                        insertionList.Add(var);
                    }
                }
                // Each selected variable is moved from its current index to its position in
                // insertionList. E.g. [A,B,C,D] with C and A selected gives insertionList [A,C]; A
                // stays at 0, C moves from 2 to 1, giving [A,C,B,D].
                for (int i = 0; i < DataGrid.Dataset.Variables.Count; i++)
                {
                    var currentVar = DataGrid.Dataset.Variables[i];
                    if (insertionList.Contains(currentVar))
                    {
                        // The source index is read again with IndexOf because earlier moves in
                        // this loop have already shifted positions.
                        VariableMoveAction action = new VariableMoveAction(DataGrid.Dataset, DataGrid.Dataset.Variables, DataGrid.Dataset.Variables.IndexOf(currentVar), insertionList.FindIndex(var => var == currentVar));
                        CoreVM.Instance.DataManager.Execute(action);
                        DataGrid.Dataset.Actions.Add(action);

                    }
                }
            }
        }
    }
}
