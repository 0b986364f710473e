/*
 * Static commands, bound from XAML, drive project and file opening, saving, SQL filtering,
 * grouping, derived columns, cell and column comments, and cell coloring in the viewer. They read
 * the current state through the CoreVM and MainWindowVM singletons. Most commands are enabled only
 * while the core worker is in standby, and many also need a dataset tab to be selected. Dataset
 * changes are passed to the data manager as action objects, and each applied action is then
 * appended to the dataset's Actions list. The color commands run on the UI dispatcher, choose
 * whole rows, a whole column or single cells from the grid selection, and write the color into the
 * variables' values; after a short delay they reload the colors explorer.
 */
using CommonWPF.Commands;
using CommonWPF.Extensions;
using CommonWPF.Views.Messages;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.Panels;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows.Options;
using Data_Viewer.Views.Windows.SQL;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Utilities.Collections;
using Task = System.Threading.Tasks.Task;
using Data_Viewer.Properties;

namespace Data_Viewer.Commands {
	/// <summary>
	/// This class exposes static commands that can be bound to in XAML using the { x:static con:StaticCommands.PropertyName } syntax.
	/// </summary>
	public static class StaticCommands {

		/// <summary>
		/// For each value of the variable whose Index equals the cell's row, copies the cell's
		/// color into the value, makes that color the ribbon's default and saves it to user
		/// settings. DefaultColorCellCommand calls this after painting each cell. Settings are
		/// saved once per matching value.
		/// </summary>
		private static void ColorsPopup_Closed(DatasetGrid.Cell selectedCell, Variable variable, object sender, EventArgs e) {
			DatasetTabItemVM selectedTabItemVM = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
			for (int i = 0; i < variable.Values.Count; i++) {
				VariableContent varPoint = variable.Values[i];

				if (varPoint.Index == selectedCell.RowIndex) {
					varPoint.Color = selectedCell.Color;
					// The default color follows the last painted cell, so the ribbon keeps showing
					// the color that was just applied.
					MainWindowVM.Instance.RibbonBarVM.DefaultColor = new SolidColorBrush(selectedCell.Color);
					Settings.Default.DefaultColor = MainWindowVM.Instance.RibbonBarVM.DefaultColor.ToString();
					Settings.Default.Save();
				}
			}
		}


		/// <summary>
		/// Rebuilds the colors explorer tree by calling GetColors(null) on the UI dispatcher.
		/// Awaiting the dispatcher operation lets the caller resume only after the rebuild has run.
		/// </summary>
		private static async Task UpdateColorsExplorer() {
			ColorsTreeVM colorsTreeView = MainWindowVM.Instance.MainColorsPaneVM.InnerDataContext;
			await Application.Current.Dispatcher.BeginInvoke(new Action(() => {
				colorsTreeView.GetColors(null);
			}));
		}

		/// <summary>
		/// Copies the cell's comments into the variable's value at the same row, then rebuilds the
		/// conversation tree. A value with no comments takes the cell's collection. A value that
		/// already has comments takes it only when the cell holds more, so a shorter list never
		/// replaces a longer one.
		/// </summary>
		private static void UpdateConversationExplorer(DatasetGrid.Cell selectedCell, Variable variable, HashedObservableCollection<Variable> allVariables) {
			for (int i = 0; i < variable.Values.Count; i++) {
				VariableContent varPoint = variable.Values[i];
				if (varPoint.Index == selectedCell.RowIndex) {
					if (varPoint.Comments == null) {
						varPoint.Comments = new HashedObservableCollection<VariableComment>();
						varPoint.Comments = selectedCell.Comments;
					} else if (selectedCell.Comments.Count > varPoint.Comments.Count) {
						varPoint.Comments = selectedCell.Comments;
					}
				}
			}
			ConversationTreeVM conversationTreeView = MainWindowVM.Instance.MainConversationPaneVM.InnerDataContext;
			conversationTreeView.GetComments();

		}
		

		/// <summary>
		/// Only rebuilds the conversation tree and leaves every value unchanged.
		/// </summary>
		private static void UpdateConversationExplorer() {
			ConversationTreeVM conversationTreeView = MainWindowVM.Instance.MainConversationPaneVM.InnerDataContext;
			conversationTreeView.GetComments();
		}

		/// <summary>
		/// The first lambda is the can-execute check and the second is the action. The action opens
		/// a file browser limited to .dvproj project files and hands the chosen file to
		/// CoreVM.ImportProject.
		/// </summary>
		public static DelegateCommand<object> OpenProjectCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby,
			Parameter => {
				new BrowseFileCommand(
					".dvproj", string.Format("Project files (*{0})|*{0}", ".dvproj"), CoreVM.Instance.ImportProject).Execute(Parameter);
			});

		/// <summary>
		/// Works like OpenProjectCommand, except that the filter string comes from CoreVM and the
		/// chosen files go to ImportFiles.
		/// </summary>
		public static DelegateCommand<object> OpenFileCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby, Parameter => {
			new BrowseFileCommand("*.*", CoreVM.Instance.GetOpenFileBrowseString(), CoreVM.Instance.ImportFiles).Execute(Parameter);
		});

		/// <summary>
		/// Looks for the newest working-session folder under a fixed folder in the user's temp path
		/// and passes its full path as the parameter to OpenFileCommand, which forwards it to
		/// BrowseFileCommand. A missing folder and a folder with no sessions each produce an error
		/// dialog instead.
		/// </summary>
		public static DelegateCommand<object> OpenFileFromSASLibraryCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby, Parameter => {
			DirectoryInfo temporaryFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "SAS Temporary Files"));
			if (!temporaryFolder.Exists) {
				MessageDialog.Show("Error", null, string.Format("Cannot find '{0}'", temporaryFolder), new string[] { "OK" });
			} else {
				// Only subfolders whose names begin with an underscore count as sessions.
				DirectoryInfo[] workingDirectories = temporaryFolder.GetDirectories("_*");
				if (workingDirectories.Length == 0) {
					MessageDialog.Show("Error", null, string.Format("Cannot find a SAS working session in '{0}'", temporaryFolder), new string[] { "OK" });
				} else {
					// Descending order by creation time puts the most recently created folder
					// first. ElementAt(0) cannot fail here, because the empty case has already
					// been handled.
					DirectoryInfo lastWorkingDirectory = workingDirectories.OrderByDescending(s => s.CreationTime).ElementAt(0);
					OpenFileCommand.Execute(lastWorkingDirectory.FullName);
				}
			}
		});

		

		public static DelegateCommand<object> FilterCommand = new DelegateCommand<object>(Param => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby
			&& MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Param => {

				// A Dataset parameter is filtered directly. Any other parameter falls back to the
				// dataset of the selected tab.
				if(!(Param is Dataset dataset)) dataset = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset;
				// A Variable parameter becomes the variable preselected in the window; otherwise
				// none is preselected.
				if(!(Param is Variable variable)) variable = null;

				// The current filter reaches the window only if it is an SQLFilter; a filter of
				// any other type arrives as null.
				Common.SQL.SQLFilter filter = dataset.Filter as Common.SQL.SQLFilter;
				SQLFilterWindow window = new SQLFilterWindow(filter);
				window.Owner = Application.Current.MainWindow;
				window.InitialVariable = variable;
				window.Datasets = new Dataset[] { ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset };

				// After the window closes there are three outcomes. An empty submission applies a
				// filter action with null, a submission that was not canceled applies a new
				// SQLFilter built from the typed expression, and a canceled window changes
				// nothing.
				window.Show(() => {
					if(window.EmptySubmission) {
						DatasetFilterAction action = new DatasetFilterAction(dataset, null);
						CoreVM.Instance.DataManager.Execute(action);
						dataset.Actions.Add(action);
					} else if(!window.Canceled) {
						DatasetFilterAction action = new DatasetFilterAction(dataset, new Common.SQL.SQLFilter(window.Expression));
						CoreVM.Instance.DataManager.Execute(action);
						dataset.Actions.Add(action);
					}
				});
			});

		/// <summary>
		/// Enabled only when a project is loaded. If the project's location is set and the file
		/// still exists, the project is saved in place; otherwise Save As runs, for example for a
		/// new project that was never saved or whose file was deleted.
		/// </summary>
		public static DelegateCommand<object> SaveCommand = new DelegateCommand<object>(Param => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && CoreVM.Instance.DataManager.Project != null, Param => {
			if(CoreVM.Instance.DataManager.Project != null && !string.IsNullOrEmpty(CoreVM.Instance.DataManager.Project.Location) && File.Exists(CoreVM.Instance.DataManager.Project.Location)) {
				CoreVM.Instance.SaveProject(null, true);
			} else {
				CoreVM.Instance.SaveAs(true, false);
			}
		});

		public static DelegateCommand<object> SaveAsCommand = new DelegateCommand<object>(Param => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && CoreVM.Instance.DataManager.Project != null, Param => {
			CoreVM.Instance.SaveAs(true, false);
		});

		/// <summary>
		/// Runs automatic grouping on the selected dataset and records the action. When
		/// GroupsCreated is empty an info dialog says so, but the action has already been added to
		/// the list.
		/// </summary>
		public static DelegateCommand<object> AutoGroupCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Parameter => {
			DatasetTabItemVM selected = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
			AutoGroupAction action = new AutoGroupAction(selected.DataGridVM.Dataset, new object());
			CoreVM.Instance.DataManager.Execute(action);
			selected.DataGridVM.Dataset.Actions.Add(action);

			if(action.GroupsCreated.Length == 0) {
				MessageDialog.Show("Info", null, "No groups have been created", new string[] { "OK" });
			}
		});

		public static DelegateCommand<object> UngroupAllCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Parameter => {
			// The code reads a result of 0 as the first button, "Yes". Any other answer leaves the
			// groups untouched.
			int result = MessageDialog.Show("Confirm", null, "Are you sure you want to ungroup all variables?", MessageDialogOptions.YesNo, new string[] { "Yes", "No" });
			if(result == 0) {
				DatasetTabItemVM selected = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
				UngroupAllAction action = new UngroupAllAction(selected.DataGridVM.Dataset, new object());
				CoreVM.Instance.DataManager.Execute(action);
				selected.DataGridVM.Dataset.Actions.Add(action);
			}
		});

		/// <summary>
		/// This command has no can-execute check, so it is always enabled; it closes the main
		/// window.
		/// </summary>
		public static DelegateCommand<object> ExitCommand = new DelegateCommand<object>(Parameter => {
			Application.Current.MainWindow.Close();
		});

		/// <summary>
		/// Shows the options window modally, owned by the main window.
		/// </summary>
		public static DelegateCommand<object> OptionsCommand = new DelegateCommand<object>(Parameter => {
			OptionsWindow window = new OptionsWindow();
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();
		});

		/// <summary>
		/// Adds a derived column to the selected dataset through the SQL variable editor. For the
		/// limited edition it first shows one or two prompts that can stop it.
		/// </summary>
		public static DelegateCommand<object> AddColumnCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Parameter => {
			Dataset dataset = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset;
			List<Variable> AllVariables = dataset.AllVariables().ToList();

			// The flag is true while the premium expiration lies in the future or when the build
			// is not the commercial one. The prompts below run only when it is false.
			bool isCommercialVersion = MainWindowVM.Instance.LanririoAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;
			bool continueExecution = true;
			bool continueExec = true;
			if (!isCommercialVersion) {
				// Dispatcher.Invoke runs synchronously, so the flags set inside are already final
				// when they are checked before the editor opens.
				System.Windows.Application.Current.Dispatcher.Invoke(() => {
					// If the dataset already has a calculated variable, a two-button dialog
					// appears. Button 0 opens the pricing page and button 1 cancels; both stop the
					// command.
					if (AllVariables.Any(v => v.Type == VariableType.Calculated)) {
						int varResult = MessageDialog.Show("Info", null, "You've reached your limit of derived columns in the free version of Lanririo. You can purchase the Edit module to lift this limit.", new string[] { "Learn more", "Cancel" });
						if (varResult == 0) {
							Process.Start("https://vendor.example/pricing");
							continueExec = false;
							continueExecution = false;
						}
						if (varResult == 1) {
							continueExec = false;
							continueExecution = false;
						}
					}
					// Otherwise, or when the first dialog returned neither index, a three-button
					// dialog appears. Button 0 opens the pricing page and stops, button 1
					// continues, and button 2 stops.
					if (continueExec) {
						int result = MessageDialog.Show("Info", null, "The free version of Lanririo allows to create only one derived column. You can purchase the Edit module to lift this limit.", new string[] { "Learn more", "Continue", "Cancel" });
						if (result == 0) {
							Process.Start("https://vendor.example/pricing");
							continueExecution = false;
						}
						if (result == 2) {
							continueExecution = false;
						}
					}
				});
			}
			if (!continueExecution) return;
			// The editor starts with a name based on "Derived" that GetUniqueName makes distinct
			// from the dataset's existing variables. The callback runs with null when nothing is
			// returned.
			new SQLVariableEditor(DataModel.Extensions.Variables.GetUniqueName(dataset.Variables, "Derived"), new Dataset[] { dataset }).Show(Result => {
				if(Result != null) {
					// The name is made unique again because the user may have typed a name that is
					// already in use.
					Result.Name = DataModel.Extensions.Variables.GetUniqueName(dataset.Variables, Result.Name);
					CoreVM.Instance.DataManager.Execute(new AddVariableAction(dataset, Result, 0));
					dataset.Actions.Add(new AddVariableAction(dataset, Result, 0));

					// The selected tab is read when the editor closes, and the new variable
					// becomes the focused variable of that tab's grid.
					DataGridVM selectedDataGridVM = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;
					selectedDataGridVM.FocusedVariable = Result;
				}
			});
		});

		/// <summary>
		/// Enabled when the worker is in standby and a dataset tab is selected. It runs and records
		/// a ClearVariableFiltersAction, then refreshes the grid view so it shows the result.
		/// </summary>
		public static DelegateCommand<object> ClearAllFiltersCommand = new DelegateCommand<object>((object Parameter) => {
			DatasetTabItemVM selectedDatasetTabItemVM = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
			return CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby && selectedDatasetTabItemVM != null;
		}, (object Parameter) => {
			DatasetTabItemVM selectedDatasetTabItemVM = MainWindowVM.Instance.TabControlVM.SelectedItem as DatasetTabItemVM;
			ClearVariableFiltersAction action = new ClearVariableFiltersAction(selectedDatasetTabItemVM.DataGridVM.Dataset, new object());
			CoreVM.Instance.DataManager.Execute(action);
			selectedDatasetTabItemVM.DataGridVM.Dataset.Actions.Add(action);

			selectedDatasetTabItemVM.DataGridVM.View.Refresh();
		});

		public static DelegateCommand<object> NewProjectCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby, Parameter => {
			if (CoreVM.Instance.DataManager.Project != null) {
				// Any loaded project is unloaded before it is replaced; a cancel keeps it.
				CoreVM.Instance.UnloadProject(true, true);
				if (CoreVM.Instance.DataManager.Project != null)
					return;
			}
			// The new project is assigned directly to the data manager, without an action object.
			CoreVM.Instance.DataManager.Project = new Project();
		});

		/// <summary>
		/// Always enabled; shows the sign-in window modally over the main window.
		/// </summary>
		public static DelegateCommand<object> SignInCommand = new DelegateCommand<object>(Parameter => {
			Views.Windows.SignIn window = new Views.Windows.SignIn();
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();
		});

		/// <summary>
		/// Toggles the comments popup of the last selected cell. Only visible cells are searched,
		/// so a selected cell that is scrolled out of view is not found and nothing happens.
		/// </summary>
		public static DelegateCommand<object> NewCellCommentCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby
			&& MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Parameter => {
				DatasetTabItemVM selectedTabItemVM = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
				DatasetGrid.CellInfo last = selectedTabItemVM.DataGridVM.View.Grid.SelectedCells.LastOrDefault();
				if (last == null) return;
				foreach (DatasetGrid.Column column in selectedTabItemVM.DataGridVM.View.Grid.VisibleColumns) {
					foreach (DatasetGrid.Cell cell in column.VisibleCells) {
						if(cell.CellInfo.RowIndex == last.RowIndex && cell.CellInfo.ColIndex == last.ColIndex) {
							DatasetGrid.Column parentColumn = cell.FindParent<DatasetGrid.Column>();
							Variable parentVariable = parentColumn.Variable;
							// The cell is given the variable of its column so that comments posted
							// from the popup can be tied to that column's data.
							cell.ParentVariable = parentVariable;

							// The callback is set only when none is attached, so toggling the
							// popup again never replaces it.
							if(cell.PostedComment == null) {
								cell.PostedComment = UpdateConversationExplorer;
							}
							cell.IsCommentsVisible = !cell.IsCommentsVisible;
							// The popup is initialized before its IsOpen property is set on the
							// next line.
							cell.InitializeCommentsPopup();

                            cell.CommentsPopup.IsOpen = cell.IsCommentsVisible;
							
						}
					}
				}
			});

		/// <summary>
		/// Shows the comment area in the column header of the column that holds the last selected
		/// cell. Unlike the cell command, it always shows the area and never hides it.
		/// </summary>
		public static DelegateCommand<object> NewColumnCommentCommand = new DelegateCommand<object>(Parameter => CoreVM.Instance.Worker.Status == Common.Workers.WorkStatus.Standby
			&& MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Parameter => {
				DatasetTabItemVM selectedTabItemVM = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
				DatasetGrid.CellInfo last = selectedTabItemVM.DataGridVM.View.Grid.SelectedCells.LastOrDefault();
				if (last == null) return;
				foreach (DatasetGrid.Column column in selectedTabItemVM.DataGridVM.View.Grid.VisibleColumns) {
					foreach (DatasetGrid.Cell cell in column.VisibleCells) {
						if (cell.CellInfo.RowIndex == last.RowIndex && cell.CellInfo.ColIndex == last.ColIndex) {
							DatasetGrid.ColumnHeader header = column.FindChild<DatasetGrid.ColumnHeader>();
						
							header.IsCommentsVisible = true;
							if (header.PostedComment == null) {
								header.PostedComment = UpdateConversationExplorer;
							}
							// The break leaves only the loop over cells; the outer loop still
							// visits the remaining columns.
							break;
						}
					}
				}
			});

		/// <summary>
		/// The parameter is color text that BrushConverter can parse, such as "Red" or "#FFFF0000".
		/// A null parameter does nothing.
		/// </summary>
		public static DelegateCommand<object> ChangeColorCommand = new DelegateCommand<object>(Parameter => {
			return MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM;
		}, async Parameter => {
			if(Parameter == null) {
				return;
			}

			// The parsed brush is cast to SolidColorBrush, and the original text is what gets
			// stored in settings.
			SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Parameter.ToString());
			if(color != null) {
				// On the UI thread, this sets and saves the new default color, reloads the grid's
				// viewer settings and then applies the color to the current selection through
				// DefaultColorCellCommand.
				await Application.Current.Dispatcher.BeginInvoke(new Action(() => {
					MainWindowVM.Instance.RibbonBarVM.DefaultColor = color;
					Settings.Default.DefaultColor = Parameter.ToString();
					Settings.Default.Save();
					DatasetGrid.DataGrid.ReloadDataviewerSettings();
					DefaultColorCellCommand.Execute(null);
				}));
				// Waits 300 ms and then reloads the colors explorer. DefaultColorCellCommand also
				// reloads it after its own delay, so the explorer can be rebuilt twice.
				await Task.Delay(300);
				await UpdateColorsExplorer();
			}
		});

		/// <summary>
		/// Paints the selection of the most recently focused grid pane with the ribbon's default
		/// color, in one of three modes: whole rows, one whole column, or single cells.
		/// </summary>
		public static DelegateCommand<object> DefaultColorCellCommand = new DelegateCommand<object>(Parameter => {
			return MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM;
		}, async Parameter => {
			await Application.Current.Dispatcher.BeginInvoke(new Action(() => {
				// Only panes whose LastFocusedTime is later than this floor can be chosen. If none
				// is later, no view is found and the command returns.
				DateTime dateMin = new DateTime(1900, 1, 1);
				DatasetGrid.DatasetView datasetView = null;
				var enumerable = MainWindowVM.Instance.RightWindowDockPanelVM.Items
					.SelectMany(f => ((DockPanelVM)f).Items);
				foreach (var item in enumerable) {
					if (((BasePaneVM)item).LastFocusedTime > dateMin) {
						dateMin = ((BasePaneVM)item).LastFocusedTime;
					}
				}
				// The second pass selects the pane with the latest focus time; when several panes
				// share that time, the last one wins. A distinct-grid pane supplies its own view,
				// and a tab pane supplies the view of its selected dataset tab, or null for any
				// other kind of tab.
				foreach (var item in enumerable) {
					if (((BasePaneVM)item).LastFocusedTime == dateMin) {
						if (item is DistinctDatasetGridPanelVM datasetGridPanelVM) {
							datasetView = datasetGridPanelVM.InnerDataContext.View;
						} else {
							if (item is TabControlPaneVM tabControlPaneVM) {
								DatasetTabItemVM datasetTabItemVM = tabControlPaneVM.InnerDataContext.SelectedItem as DatasetTabItemVM;
								datasetView = datasetTabItemVM?.DataGridVM.View;
							}
						}
					}
				}

				if(datasetView == null) {
					return;
				}

				if (datasetView.Grid.SelectedCells.Count == 0) { return; }

				bool selectedVariablesHaveColor = false;
				bool selectedSpecificColumnHaveColor = false;
				DatasetGrid.CellInfo last = datasetView.Grid.SelectedCells.LastOrDefault();
				int countDistinctRows = 0;
				var selectedCells = datasetView.Grid.SelectedCells;
				List<DatasetGrid.Cell> distinctSelectedCells = new List<DatasetGrid.Cell>();

				// Counts the distinct selected rows among the visible cells and keeps the first
				// cell found for each row. For example, cells at (row 2, col 0), (row 2, col 1)
				// and (row 5, col 0) give countDistinctRows = 2.
				foreach (DatasetGrid.Cell cell in datasetView.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
					if (datasetView.Grid.SelectedCells.Contains(cell.CellInfo)) {
						if (distinctSelectedCells.Count == 0) {
							countDistinctRows++;
							distinctSelectedCells.Add(cell);
						} else {
							if (distinctSelectedCells.Where(c => c.RowIndex == cell.RowIndex).Count() == 0) {
								countDistinctRows++;
								distinctSelectedCells.Add(cell);
							}
						}
					}
				}

				int countColumns = datasetView.Grid.Dataset.Variables.Count;

				// The selection counts as whole rows when rows × variables equals the number of
				// selected cells. For example, 2 rows × 4 variables = 8 cells, and then every
				// variable's values at those row indices are colored.
				if (countDistinctRows * countColumns == selectedCells.Count) {
					selectedVariablesHaveColor = true;
					foreach (Variable variable in datasetView.Grid.Dataset.Variables) {
						for (int i = 0; i < variable.Values.Count; i++) {
							VariableContent content = variable.Values[i];
							if (distinctSelectedCells.Any(c => c.RowIndex == content.Index)) {
								content.Color = ((SolidColorBrush)MainWindowVM.Instance.RibbonBarVM.DefaultColor).Color;
							}
						}
					}
					datasetView.Refresh();
				}

				// If the selection is not whole rows, the command checks the column of the last
				// selected cell. When the selected cells in that column number as many as the
				// first variable's values, every value of that column's variable is colored.
				if (!selectedVariablesHaveColor) {
					foreach (DatasetGrid.Cell cell in datasetView.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
						if (cell.CellInfo.ColIndex == last.ColIndex) {
							var selectedCellsOfSelectedColumn = datasetView.Grid.SelectedCells.Where(c => cell.CellInfo.ColIndex == c.ColIndex);
							if (selectedCellsOfSelectedColumn != null) {
								if (selectedCellsOfSelectedColumn.Count() == datasetView.Grid.Dataset.Variables[0].Values.Count) {
									selectedSpecificColumnHaveColor = true;
									DatasetGrid.Column cellColumn = cell.FindParent<DatasetGrid.Column>();
									Variable cellVariable = cellColumn.Variable;
									for (var i = 0; i < cellVariable.Values.Count; i++) {

										VariableContent varPoint = cellVariable.Values[i];
										varPoint.Color = ((SolidColorBrush)MainWindowVM.Instance.RibbonBarVM.DefaultColor).Color;
									}

									datasetView.Refresh();
									// The first matching cell is enough, because the entire column
									// has already been colored.
									break;
								}
							}
						}
					}
				}

				// Otherwise each visible selected cell is painted by itself, and
				// ColorsPopup_Closed writes its color back into the matching value.
				if (!selectedVariablesHaveColor && !selectedSpecificColumnHaveColor) {
					foreach (DatasetGrid.Cell cell in datasetView.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
						if (datasetView.Grid.SelectedCells.Contains(cell.CellInfo)) {
							DatasetGrid.Column cellParentColumn = cell.FindParent<DatasetGrid.Column>();
							Variable cellParentVariable = cellParentColumn.Variable;
							cell.ApplyColor(((SolidColorBrush)MainWindowVM.Instance.RibbonBarVM.DefaultColor).Color);
							ColorsPopup_Closed(cell, cellParentVariable, null, null);
						}
					}
				}
			}));
			// After the dispatched work, waits 300 ms and then reloads the colors explorer.
			await Task.Delay(300);
			await UpdateColorsExplorer();
		});

		/// <summary>
		/// Flips the ribbon's highlight flag and copies the new value to the grid of the selected
		/// tab.
		/// </summary>
		public static DelegateCommand<object> ToggleIsHighlightCommand = new DelegateCommand<object>(Param => MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM, Param => {
			MainWindowVM.Instance.RibbonBarVM.IsHighlightEnabled = !MainWindowVM.Instance.RibbonBarVM.IsHighlightEnabled;
			DatasetTabItemVM datasetTabItemVM = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
			datasetTabItemVM.DataGridVM.View.Grid.IsHighlightModeEnabled = MainWindowVM.Instance.RibbonBarVM.IsHighlightEnabled;
		});

		/// <summary>
		/// Uses the same three modes as DefaultColorCellCommand but applies Transparent. It works
		/// on the selected tab's grid rather than the most recently focused pane, and it does not
		/// change the default color or the settings.
		/// </summary>
		public static DelegateCommand<object> ClearColorCommand = new DelegateCommand<object>(Param => {
			return MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM;
		}, async Param => {
			await Application.Current.Dispatcher.BeginInvoke(new Action(() => {

				DatasetTabItemVM datasetTabItemVM = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;

				bool selectedVariablesHaveColor = false;
				bool selectedSpecificColumnHaveColor = false;
				DatasetGrid.CellInfo last = datasetTabItemVM.DataGridVM.View.Grid.SelectedCells.LastOrDefault();
				// With an empty selection, last is null, but the command returns here before last
				// is used.
				if (datasetTabItemVM.DataGridVM.View.Grid.SelectedCells.Count == 0) { return; }
				int countDistinctRows = 0;
				var selectedCells = datasetTabItemVM.DataGridVM.View.Grid.SelectedCells;
				List<DatasetGrid.Cell> distinctSelectedCells = new List<DatasetGrid.Cell>();

				foreach (DatasetGrid.Cell cell in datasetTabItemVM.DataGridVM.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
					if (datasetTabItemVM.DataGridVM.View.Grid.SelectedCells.Contains(cell.CellInfo)) {
						if (distinctSelectedCells.Count == 0) {
							countDistinctRows++;
							distinctSelectedCells.Add(cell);
						} else {
							if (distinctSelectedCells.Where(c => c.RowIndex == cell.RowIndex).Count() == 0) {
								countDistinctRows++;
								distinctSelectedCells.Add(cell);
							}
						}
					}
				}

				int countColumns = datasetTabItemVM.DataGridVM.Dataset.Variables.Count;

				// This is the same whole-row test, for example 3 rows × 5 variables = 15 selected
				// cells.
				if (countDistinctRows * countColumns == selectedCells.Count) {
					selectedVariablesHaveColor = true;
					foreach (Variable variable in datasetTabItemVM.DataGridVM.Dataset.Variables) {
						for (int i = 0; i < variable.Values.Count; i++) {
							VariableContent content = variable.Values[i];
							if (distinctSelectedCells.Any(c => c.RowIndex == content.Index)) {
								content.Color = Brushes.Transparent.Color;
							}
						}
					}
					datasetTabItemVM.DataGridVM.View.Refresh();
				}

				// This is the same whole-column test, measured against the value count of the
				// first variable.
				if (!selectedVariablesHaveColor) {
					foreach (DatasetGrid.Cell cell in datasetTabItemVM.DataGridVM.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
						if (cell.CellInfo.ColIndex == last.ColIndex) {
							var selectedCellsOfSelectedColumn = datasetTabItemVM.DataGridVM.View.Grid.SelectedCells.Where(c => cell.CellInfo.ColIndex == c.ColIndex);
							if (selectedCellsOfSelectedColumn != null) {
								if (selectedCellsOfSelectedColumn.Count() == datasetTabItemVM.DataGridVM.Dataset.Variables[0].Values.Count) {
									selectedSpecificColumnHaveColor = true;
									DatasetGrid.Column cellColumn = cell.FindParent<DatasetGrid.Column>();
									Variable cellVariable = cellColumn.Variable;
									for (var i = 0; i < cellVariable.Values.Count; i++) {
										VariableContent varPoint = cellVariable.Values[i];
										varPoint.Color = Brushes.Transparent.Color;
									}

									datasetTabItemVM.DataGridVM.View.Refresh();
									break;
								}
							}
						}
					}
				}

				if (!selectedVariablesHaveColor && !selectedSpecificColumnHaveColor) {
					foreach (DatasetGrid.Cell cell in datasetTabItemVM.DataGridVM.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells)) {
						if (datasetTabItemVM.DataGridVM.View.Grid.SelectedCells.Contains(cell.CellInfo)) {
							DatasetGrid.Column cellColumn = cell.FindParent<DatasetGrid.Column>();
							Variable cellVariable = cellColumn.Variable;
							// The cell is cleared first, and the value at the same row then takes
							// the cell's resulting color.
							cell.ApplyColor(Brushes.Transparent.Color);
							for (var i = 0; i < cellVariable.Values.Count; i++) {
								VariableContent varPoint = cellVariable.Values[i];
								if (varPoint.Index == cell.RowIndex) {
									varPoint.Color = cell.Color;
								}
							}

						}
					}
				}
			}));
			// Waits 300 ms and then reloads the colors explorer so that it reflects the cleared
			// colors.
			await Task.Delay(300);
			await UpdateColorsExplorer();
		});
	}
}
