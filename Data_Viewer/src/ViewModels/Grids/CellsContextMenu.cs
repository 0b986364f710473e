/*
 * Builds the right-click menu for the dataset grid's cells and carries out its actions: copying,
 * row value filters, cell and row colouring, and opening a comment popup. Most actions find the UI
 * Cell for the last selected CellInfo by scanning every visible cell of every visible column and
 * comparing row and column indexes. Colour actions open or drive that cell's colour popup on the
 * UI dispatcher. They then copy the resulting colour into the matching VariableContent entries of
 * the dataset's variables, wait 300 ms and ask the main window's colours pane to reload. Posting a
 * comment copies the cell's comment collection into the variable's entries and reloads the
 * conversation pane.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.Extensions;
using CommonWPF.ViewModels.ContextMenus;
using CommonWPF.Views.Messages;
using Data_Viewer.Commands;
using Data_Viewer.Properties;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Windows;
using DatasetGrid;
using DataModel.Data.DataFiles.Variables;
using Utilities.Collections;

namespace Data_Viewer.ViewModels.Grids
{
    /// <summary>
    /// Context menu view model tied to one DataGridVM. The menu tree is built once in the
    /// constructor, and its commands read the grid's selection when they run, not when the menu is
    /// built.
    /// </summary>
    public class CellsContextMenu: ContextMenuVM
    {
        #region Properties

            /// <summary>
            /// The grid whose selection, view and dataset the commands read. It is set only by the
            /// constructor.
            /// </summary>
            public DataGridVM DataGrid { get; private set; }

        #endregion

        #region Constructors

            public CellsContextMenu(DataGridVM DataGrid)
            {
                this.DataGrid = DataGrid;
                
                // Only the two filter entries are given a CanExecute check
                // (CanAddCellValueFilter); the other commands are built without one. Every lambda
                // ignores its DependencyObject parameter. The colour and comment items act on the
                // last selected cell.
                this.Items = new System.Collections.ObjectModel.ObservableCollection<MenuItemVM>()
                {
                    new MenuItemVM("Copy", new DelegateCommand<DependencyObject>(o => this.DataGrid.View.Grid.Copy(this.DataGrid.SelectedCells)), image: ImageProvider.GetAbsoluteUrl("Resources/General/CopyIcon.png", "Data_Viewer")),
                    new MenuItemVM("Filter Rows", new MenuItemVM[]
                    {
                        new MenuItemVM("Keep only selected values (Ctrl+N)", new DelegateCommand<DependencyObject>(CanAddCellValueFilter, o => AddCellValueFilter(false)), image: ImageProvider.GetAbsoluteUrl("/Resources/Filtering/IncludeValuesIcon.png", "Data_Viewer")),
                        new MenuItemVM("Exclude selected values (Ctrl+M)", new DelegateCommand<DependencyObject>(CanAddCellValueFilter, o => AddCellValueFilter(true)), image: ImageProvider.GetAbsoluteUrl("/Resources/Filtering/ExcludeValuesIcon.png", "Data_Viewer")),
                        new MenuItemVM("Filter...", StaticCommands.FilterCommand)
                    }){ Icon = ImageProvider.GetAbsoluteUrl("Resources/General/FilterIcon.png", "Data_Viewer") },
                    null,
                    new MenuItemVM("Color Options", new MenuItemVM[]
                    {
                        new MenuItemVM("Color selected cell(s)", new DelegateCommand<DependencyObject>(async o => await ColorSelectedCellsAsync()), image: ImageProvider.GetAbsoluteUrl("Resources/General/Flag.png", "Data_Viewer")),
                        new MenuItemVM("Clear selected cell(s) color", new DelegateCommand<DependencyObject>(async o => await ClearSelectedCellsColorAsync()), image: ImageProvider.GetAbsoluteUrl("Resources/General/unflag.png", "Data_Viewer")),
                        null,
                        new MenuItemVM("Color row", new DelegateCommand<DependencyObject>(o => ColorRow()), image: ImageProvider.GetAbsoluteUrl("Resources/General/Flag.png", "Data_Viewer")),
                        new MenuItemVM("Clear row color", new DelegateCommand<DependencyObject>(async o => await ClearRowColorAsync()), image: ImageProvider.GetAbsoluteUrl("Resources/General/unflag.png", "Data_Viewer"))
                    }){ Icon = ImageProvider.GetAbsoluteUrl("Resources/General/Flag.png", "Data_Viewer") },
                    new MenuItemVM("New Comment", new DelegateCommand<DependencyObject>(o => AddNewComment()), image: ImageProvider.GetAbsoluteUrl("Resources/General/comment.png", "Data_Viewer"))
                };
            }
            
        #endregion

        #region Methods

            /// <summary>
            /// Opens the comments popup on the visible cell that matches the last selected
            /// CellInfo. Last throws on an empty selection, and if the matching cell is not among
            /// the visible cells, nothing opens.
            /// </summary>
            public void AddNewComment()
            {
                var cell = DataGrid.SelectedCells.Last();

                foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                {
                    if (c.CellInfo.RowIndex == cell.RowIndex && c.CellInfo.ColIndex == cell.ColIndex)
                    {
                        var col = c.FindParent<Column>();
                        var var = col.Variable;
                        // The column's Variable is stored on the cell before its comments popup is
                        // initialised and shown.
                        c.ParentVariable = var;

                        // A callback that is already attached is kept; one is set only when none
                        // is present.
                        if (c.PostedComment == null)
                            c.PostedComment = UpdateConversationExplorer;

                        c.IsCommentsVisible = true;
                        c.InitializeCommentsPopup();
                        c.CommentsPopup.IsOpen = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// Callback run after a comment is posted. For each entry of the matching variable
            /// whose Index equals the cell's row, the entry takes the cell's Comments collection if
            /// it had none, or if the cell now holds more items. For example, an entry with 2
            /// comments is replaced when the cell has 3 but kept when the cell has 2. The
            /// conversation pane reloads afterwards whether or not anything matched.
            /// </summary>
            private static void UpdateConversationExplorer(Cell selectedCell, Variable variable, HashedObservableCollection<Variable> allVariables)
            {
                foreach (Variable v in allVariables)
                {
                    // Entries of every other variable in the collection are skipped.
                    if (v != variable)
                        continue;

                    for (int i = 0; i < v.Values.Count; i++)
                    {
                        VariableContent stat = v.Values[i];
                        if (stat.Index == selectedCell.RowIndex)
                        {
                            if (stat.Comments == null)
                            {
                                stat.Comments = new HashedObservableCollection<VariableComment>();
                                stat.Comments = selectedCell.Comments;
                            }
                            else if (selectedCell.Comments.Count > stat.Comments.Count)
                            {
                                stat.Comments = selectedCell.Comments;
                            }
                        }
                    }
                }

                // The conversation pane is reached through the main window singleton and told to
                // reload its comments.
                var conversationTreeView = MainWindowVM.Instance.MainConversationPaneVM.InnerDataContext;
                conversationTreeView.GetComments();
            }

            /// <summary>
            /// Writes the cell's colour into every row
            /// entry of the given variable that has the cell's row index, and makes that colour the
            /// saved default. Settings are saved once for each matching entry.
            /// </summary>
            private void ColorsPopup_Closed(Cell selectedCell, Variable variable, object sender, EventArgs e)
            {                
                foreach (var v in DataGrid.Dataset.Variables)
                {
                    if (v != variable)
                        continue;

                    for(int i = 0; i < v.Values.Count; i++)
                    {
                        VariableContent stat = v.Values[i];
                        if(stat.Index == selectedCell.RowIndex)
                        {
                            stat.Color = selectedCell.Color;
                            MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
                            Settings.Default.DefaultColor = MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
                            Settings.Default.Save();
                        }
                    }                    
                }
            }

            /// <summary>
            /// Clears the last selected cell's colour by running its colour panel's clear command
            /// with transparent. An empty selection does nothing, and it also skips the pane
            /// refresh.
            /// </summary>
            private async Task ClearCellColorAsync()
            {
                var cell = DataGrid.SelectedCells.LastOrDefault();

                if (cell != null)
                {
                    // The cell lookup and popup work touch WPF elements, so they run on the UI
                    // dispatcher. Awaiting the returned operation waits until that callback has
                    // finished.
                    await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                        {
                            if (c.CellInfo.RowIndex == cell.RowIndex && c.CellInfo.ColIndex == cell.ColIndex)
                            {
                                c.InitializeColorsPopup(PlacementMode.Right);
                                c.colorsPanel.ClearColorCommand.Execute(Brushes.Transparent.Color);
                                break;
                            }
                        }
                    }));

                    // The colours pane reload comes only after the dispatcher work and a 300 ms
                    // pause.
                    await Task.Delay(300);
                    await UpdateColorsExplorer();
                }
            }

            /// <summary>
            /// Opens the colour popup on the last selected visible cell. The colouring itself
            /// happens when the popup closes, in ColorsSelectedPopup_ClosedAsync, which applies the
            /// picked colour to the whole selection.
            /// </summary>
            private async Task ColorSelectedCellsAsync()
            {
                var cell = DataGrid.SelectedCells.LastOrDefault();

                if (cell != null)
                {
                    await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                        {
                            if (c.CellInfo.RowIndex == cell.RowIndex && c.CellInfo.ColIndex == cell.ColIndex)
                            {
                                var col = c.FindParent<Column>();
                                var var = col.Variable;
                                
                                c.InitializeColorsPopup(PlacementMode.Right);
                                c.ColorsPopup.IsOpen = true;
                                // The handler captures this cell and the Variable of its column,
                                // and runs when the popup closes.
                                c.ColorsPopup.Closed += new EventHandler(async (sender, args) => await ColorsSelectedPopup_ClosedAsync(c, var, sender, args));
                                break;
                            }
                        }
                    }));
                }
            }

            /// <summary>
            /// Runs when the selection colour popup closes. First it writes the clicked cell's
            /// colour into its variable's entries for that row and makes it the ribbon default and
            /// saved setting. Next it paints every visible selected cell with the ribbon default
            /// and records each one through ColorsPopup_Closed. Finally it reloads the colours
            /// pane.
            /// </summary>
            private async Task ColorsSelectedPopup_ClosedAsync(Cell selectedCell, Variable variable, object sender, EventArgs e)
            {
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (var v in DataGrid.Dataset.Variables)
                    {
                        if (v != variable)
                            continue;

                        for (int i = 0; i < v.Values.Count; i++)
                        {
                            VariableContent stat = v.Values[i];
                            if (stat.Index == selectedCell.RowIndex)
                            {
                                stat.Color = selectedCell.Color;
                                MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
                                Settings.Default.DefaultColor = MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
                                Settings.Default.Save();
                            }
                        }
                    }

                    // Only cells returned by VisibleCells are checked against the grid's own
                    // selection, so the colour reaches just the selected cells currently visible.
                    foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                    {
                        if (DataGrid.View.Grid.SelectedCells.Contains(c.CellInfo))
                        {
                            var col = c.FindParent<Column>();
                            var var = col.Variable;

                            // If the loop above matched an entry, DefaultColor now holds the
                            // picked colour; otherwise the earlier default is applied.
                            c.ApplyColor(((SolidColorBrush)MainWindowVM.Instance.RibbonBarVM.DefaultColor).Color);

                            // Passes the cell just painted and its own column's variable, so that
                            // cell's colour is written into that variable's entries for its row.
                            ColorsPopup_Closed(c, var, null, null);

                        }
                    }
                }));
                await Task.Delay(300);
                await UpdateColorsExplorer();
            }
            
            /// <summary>
            /// Sets every visible selected cell to transparent, then copies each cell's resulting
            /// Color into its own variable's entries for that row. Unlike colouring, this leaves
            /// the ribbon default and the saved settings unchanged.
            /// </summary>
            private async Task ClearSelectedCellsColorAsync()
            {
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                    {
                        if (DataGrid.View.Grid.SelectedCells.Contains(c.CellInfo))
                        {
                            var col = c.FindParent<Column>();
                            var var = col.Variable;


                            c.ApplyColor(Brushes.Transparent.Color);

                            foreach (var v in DataGrid.Dataset.Variables)
                            {
                                if (v != var)
                                    continue;

                                for (int i = 0; i < v.Values.Count; i++)
                                {
                                    VariableContent stat = v.Values[i];
                                    if (stat.Index == c.RowIndex)
                                    {
                                        stat.Color = c.Color;
                                    }
                                }
                            }
                        }
                    }
                }));
                await Task.Delay(300);
                await UpdateColorsExplorer();
            }

            /// <summary>
            /// Runs when a row colour popup closes. There is no variable check here, so every entry
            /// of every variable whose Index equals the row gets the cell's colour, and that
            /// colours the whole row. The ribbon default and settings are updated, and then the
            /// whole grid view is refreshed.
            /// </summary>
            private async Task ColorsPopupRow_ClosedAsync(Cell selectedCell, object sender, EventArgs e)
            {
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (var v in DataGrid.Dataset.Variables)
                    {
                        for (int i = 0; i < v.Values.Count; i++)
                        {
                            VariableContent stat = v.Values[i];
                            if (stat.Index == selectedCell.RowIndex)
                            {
                                stat.Color = selectedCell.Color;
                                MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
                                Settings.Default.DefaultColor = MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
                                Settings.Default.Save();
                            }
                        }
                    }

                    DataGrid.View.Refresh();
                }));
                await Task.Delay(300);
                await UpdateColorsExplorer();
            }

            /// <summary>
            /// Opens the colour popup on the visible cell that matches the last selection. The row
            /// is coloured when the popup closes, and an empty selection returns before any popup
            /// opens.
            /// </summary>
            private void ColorRow()
            {
                var cell = DataGrid.SelectedCells.LastOrDefault();
                if (cell == null)
                    return;

                foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                {
                    if (c.CellInfo.RowIndex == cell.RowIndex && c.CellInfo.ColIndex == cell.ColIndex)
                    {                                        
                        c.InitializeColorsPopup(PlacementMode.Right);
                        c.ColorsPopup.IsOpen = true;
                        c.ColorsPopup.Closed += new EventHandler(async (sender, args) => await ColorsPopupRow_ClosedAsync(c, sender, args));
                    }
                }
            }

            /// <summary>
            /// Clears the last selected visible cell through its colour panel. It then copies that
            /// cell's Color, as it stands after the clear command, into every variable's entries
            /// for the row, refreshes the view, and reloads the colours pane after the pause.
            /// </summary>
            private async Task ClearRowColorAsync()
            {
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // LastOrDefault plus the null check makes an empty selection a no-op inside
                    // the dispatcher callback.
                    var cell = DataGrid.SelectedCells.LastOrDefault();
                    if (cell == null)
                        return;
                    foreach (Cell c in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                    {
                        if (c.CellInfo.RowIndex == cell.RowIndex && c.CellInfo.ColIndex == cell.ColIndex)
                        {
                            c.InitializeColorsPopup(PlacementMode.Right);
                            c.colorsPanel.ClearColorCommand.Execute(Brushes.Transparent.Color);

                            foreach (var v in DataGrid.Dataset.Variables)
                            {
                                for (int i = 0; i < v.Values.Count; i++)
                                {
                                    VariableContent stat = v.Values[i];

                                    if (stat.Index == c.RowIndex)
                                    {
                                        stat.Color = c.Color;
                                    }
                                }
                            }
                            // Only the first matching cell is handled.
                            break;
                        }
                    }

                    DataGrid.View.Refresh();
                }));

                await Task.Delay(300);
                await UpdateColorsExplorer();
            }

            /// <summary>
            /// Gets the colours pane's data context from the main window singleton and, on the UI
            /// dispatcher, calls GetColors with a null argument.
            /// </summary>
            private static async Task UpdateColorsExplorer()
            {
                var colorsTreeView = MainWindowVM.Instance.MainColorsPaneVM.InnerDataContext;
                await Application.Current.Dispatcher.BeginInvoke((Action)(() => { colorsTreeView.GetColors(null); }));
            }

            /// <summary>
            /// Builds one set of distinct values for each variable from the selected cells and
            /// hands them to the grid as a filter. Exclude set to false keeps only those values,
            /// and true removes them. For example, two cells of column 2 that both hold "A" plus
            /// one cell of column 0 holding 5 give {column 2 variable: {A}, column 0 variable:
            /// {5}}.
            /// </summary>
            public void AddCellValueFilter(bool Exclude)
            {
                if (DataGrid.SelectedCells.Count == 0)
                    return;

                // Above 20000 selected cells the user gets an error dialog and no filter is added.
                // Exactly 20000 is still allowed.
                if (DataGrid.SelectedCells.Count > 20000)
                {
                    MessageDialog.Show("Error", null, "Unable to generate filter.  Please try reducing the number of selected cells.");
                    return;
                }
                
                var newFilters = new System.Collections.Generic.Dictionary<Variable, System.Collections.Generic.HashSet<object>>();
                foreach (CellInfo ci in DataGrid.SelectedCells)
                {
                    // ColIndex is used directly as an index into Dataset.Variables. The value is
                    // read through DataGrid.View at the cell's row index.
                    Variable v = DataGrid.Dataset.Variables[ci.ColIndex];
                    object o = DataGrid.View[v][ci.RowIndex];

                    System.Collections.Generic.HashSet<object> values;
                    // TryGetValue leaves values null on a miss, and that is how a variable's set
                    // is created the first time the variable appears.
                    newFilters.TryGetValue(v, out values);
                    if (values == null)
                        newFilters[v] = new System.Collections.Generic.HashSet<object>();

                    // Repeated values collapse to one entry. For example, ten selected cells
                    // holding 0 in one column add a single 0.
                    if (!newFilters[v].Contains(o))
                        newFilters[v].Add(o);
                }

                DataGrid.AddValueFilter(newFilters, Exclude);
            }

            /// <summary>
            /// Enables the two filter items only when cells are selected, the core worker is idle
            /// and the selected tab is a dataset tab. The target parameter is not used.
            /// </summary>
            private bool CanAddCellValueFilter(DependencyObject target)
            {
                return DataGrid.SelectedCells.Count > 0 && CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Idle && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM;
            }

        #endregion
    }
}
