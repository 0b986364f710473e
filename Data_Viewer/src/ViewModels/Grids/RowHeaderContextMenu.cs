/*
 * Adds two entries to a grid's row-header context menu: one colours a row, the other clears a
 * row's colour. Both act on the grid's first selected cell, not on the header that was clicked.
 * Colouring opens the colour popup of the matching visible cell. When that popup closes, the
 * chosen colour is copied onto every dataset value whose Index equals the row, and it is also
 * stored as the default colour. Both paths then refresh the grid view. After a 300 ms pause they
 * ask the colours tree to reload its list.
 */
using CommonWPF.Commands;
using CommonWPF.ViewModels.ContextMenus;
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Tabs;
using DataModel.Data.DataFiles.Datasets;
using DatasetGrid;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.DataFiles.Variables;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Data_Viewer.ViewModels.Windows;
using System.Threading.Tasks;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.Properties;
using CommonWPF;
using Data_Viewer.ViewModels.Panels;

namespace Data_Viewer.ViewModels.Grids
{
    public class RowHeaderContextMenu : ContextMenuVM
    {

        /// <summary>
        /// The grid whose selection, visible cells and dataset every menu action reads and changes.
        /// </summary>
        public DataGridVM DataGrid { get; protected set; }

        public RowHeaderContextMenu(DataGridVM DataGrid)
        {
            this.DataGrid = DataGrid;

            List<MenuItemVM> items = new List<MenuItemVM>();

            // The RowHeaderButton passed to the command is ignored, so the command uses
            // DataGrid.SelectedCells rather than the header that was clicked.
            items.Add(new MenuItemVM("Color row", new DelegateCommand<RowHeaderButton>(o => this.ColorRow()), ImageProvider.GetAbsoluteUrl("Resources/General/Flag.png", "Data_Viewer")));
            items.Add(new MenuItemVM("Clear row color", new DelegateCommand<RowHeaderButton>(async o => await this.ClearRowColor()), ImageProvider.GetAbsoluteUrl("Resources/General/unflag.png", "Data_Viewer")));

            Items = new ObservableCollection<MenuItemVM>(items);
        }

        /// <summary>
        /// Runs when a cell's colour popup closes. It walks every variable's values and sets the
        /// popup colour on each value whose Index equals the cell's RowIndex, so the whole row
        /// across all variables gets that colour. It then saves the colour to user settings as the
        /// ribbon's default brush.
        /// </summary>
        private async Task ColorsPopupRow_Closed(Cell selectedCell, object sender, EventArgs e)
        {
            await Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                foreach (DataModel.Data.DataFiles.Variables.Variable v in DataGrid.Dataset.Variables)
                {
                    for (int i = 0; i < v.Values.Count; i++)
                    {
                        VariableContent content = v.Values[i];

                        if (content.Index == selectedCell.RowIndex)
                        {
                            content.Color = selectedCell.Color;
                        }
                    }
                }

                Windows.MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
                Data_Viewer.Properties.Settings.Default.DefaultColor = Windows.MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
                Data_Viewer.Properties.Settings.Default.Save();
                DataGrid.View.Refresh();
            }));

            // The colours tree is reloaded only after the dispatcher work has been queued and a
            // further 300 ms have passed.
            await Task.Delay(300);

            await UpdateColorsExplorer();
        }

        private void ColorRow()
        {
            // Only the first selected cell counts; with nothing selected the command does nothing.
            CellInfo originalCellInfo = DataGrid.SelectedCells.FirstOrDefault();

            if (originalCellInfo == null) return;

            // Only cells in visible columns are searched. If the selected cell is scrolled out of
            // view, no popup opens.
            foreach (Cell innerCell in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
            {
                if (innerCell.CellInfo.RowIndex == originalCellInfo.RowIndex && innerCell.CellInfo.ColIndex == originalCellInfo.ColIndex)
                {
                    innerCell.InitializeColorsPopup(System.Windows.Controls.Primitives.PlacementMode.Right);
                    innerCell.ColorsPopup.IsOpen = true;
                    innerCell.ColorsPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;

                    // The lambda captures innerCell, so the close handler reads the colour picked
                    // in that cell's popup.
                    innerCell.ColorsPopup.Closed += async (sender, args) => await ColorsPopupRow_Closed(innerCell, sender, args);

                    break;
                }
            }
        }

        private async Task ClearRowColor()
        {
            await Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // The selection is read inside the dispatcher action. An empty selection returns
                // from the lambda and skips the refresh as well.
                CellInfo originalCellInfo = DataGrid.SelectedCells.FirstOrDefault();

                if (originalCellInfo == null) return;

                foreach (Cell innerCell in DataGrid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                {
                    // Only the row has to match here, so the first visible cell in the selected
                    // row is used.
                    if (innerCell.CellInfo.RowIndex == originalCellInfo.RowIndex)
                    {
                        innerCell.InitializeColorsPopup(System.Windows.Controls.Primitives.PlacementMode.Right);

                        // Clearing goes through the cell's own colour panel with the transparent
                        // colour. The cell's resulting Color is then copied onto every value in
                        // the dataset row, as ColorRow does.
                        innerCell.colorsPanel.ClearColorCommand.Execute(Brushes.Transparent.Color);
                        foreach (DataModel.Data.DataFiles.Variables.Variable v in DataGrid.Dataset.Variables)
                        {
                            for (int i = 0; i < v.Values.Count; i++)
                            {
                                VariableContent content = v.Values[i];

                                if (content.Index == innerCell.RowIndex)
                                {
                                    content.Color = innerCell.Color;
                                }
                            }
                        }

                        break;
                    }
                }

                // This refresh runs whenever a cell was selected, even if no visible cell in that
                // row was found.
                DataGrid.View.Refresh();
            }));

            await Task.Delay(300);

            await UpdateColorsExplorer();
        }

        /// <summary>
        /// Takes the colours tree from the main window's colours pane and calls GetColors(null) on
        /// the UI dispatcher.
        /// </summary>
        private static async Task UpdateColorsExplorer()
        {
            ColorsTreeVM colorsTreeView = MainWindowVM.Instance.MainColorsPaneVM.InnerDataContext;

            await Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                colorsTreeView.GetColors(null);
            }));
        }
    }
}
