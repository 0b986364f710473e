/*
 * Builds a flat tree of colour nodes from a dataset's variable entries and lets the user jump to
 * the matching cell in the active grid. Setting Dataset copies its view filter into the filter box
 * and rebuilds the nodes through GetColors, which clears FirstGeneration's children and adds one
 * ColorNodeVM per coloured entry, optionally limited to one colour passed as a string.
 * ExecuteNode, reached from the node-execute command or the context menu, scrolls the selected
 * tab's grid to the node's row and column, then corrects the row when the grid is sorted. The
 * filter overrides toggle node visibility in place rather than rebuilding.
 */
using CommonWPF;
using CommonWPF.Commands;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DatasetGrid;
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Utilities.Collections;

namespace Data_Viewer.ViewModels.Trees
{
    public class ColorsTreeVM : FilterableTreeVM
    {
        #region Fields
        private Dataset _dataset;
        private BulkObservableCollection<FolderNodeVM> _variables;
        private ICommand _refreshCommand;
        private ICommand _changeColorCommand;
        private ICommand _clearColorCommand;
        #endregion

        #region Properties

        /// <summary>
        /// A non-null dataset rebuilds the nodes at once with no colour filter; null only empties
        /// the filter box and leaves the existing nodes in place.
        /// </summary>
        public Dataset Dataset
        {
            get
            {
                return _dataset;
            }
            set
            {
                _dataset = value;

                if (_dataset != null)
                {
                    // Put the current dataset view filter in the filter box
                    FilterVM.Text = _dataset.VariableViewFilter;             
                    GetColors(null);                                            
                }
                else
                {
                    // Empty the filter box
                    FilterVM.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Raises a change notification on each assignment; only this class or subclasses can
        /// replace the collection.
        /// </summary>
        public BulkObservableCollection<FolderNodeVM> Variables
        {
            get
            {
                return _variables;
            }
            protected set
            {
                _variables = value;
                OnPropertyChanged("Variables");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each of the three commands is created on first access and cached; its parameter reaches
        /// GetColors as the colour filter.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new Commands.ExecuteCommands((param => GetColors(param)),true));
            }
        }
        public ICommand ChangeColorCommand
        {
            get
            {
                return _changeColorCommand ?? (_changeColorCommand = new Commands.ExecuteCommands((param => GetColors(param)), true));
            }
        }
        public ICommand ClearColorCommand
        {
            get
            {
                return _clearColorCommand ?? (_clearColorCommand = new Commands.ExecuteCommands((param => GetColors(param)), true));
            }
        }
        private void ClearColor(object param)
        {
        }
        #endregion
        /// <summary>
        /// Records the node last passed to ExecuteNode.
        /// </summary>
        private ColorNodeVM CurrentNode { get; set; }

        #region Constructors
        public ColorsTreeVM(Dataset Dataset)
        {
            this.ItemsAreDraggable = false;
 
            this.Variables = new BulkObservableCollection<FolderNodeVM>();

           this.FirstGeneration = new NodeVM();

            // Set once FirstGeneration exists, because a dataset fills it with its colours.
            this.Dataset = Dataset;

            // The menu keeps a back reference to this tree, which its command delegates read.
            this.ContextMenu = new ColorsTreeContextMenu()
            {
                Tree = this
            };

            this.NodeExecuteCommand = new DelegateCommand<ColorNodeVM>(node => ExecuteNode(node));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears and refills FirstGeneration's children with one node per variable entry whose
        /// colour is not transparent. A null param keeps every such entry; otherwise param's string
        /// form is parsed by ColorConverter (for example "#FFFF0000" or "Red") and only entries of
        /// exactly that colour, alpha included, are kept. A string that does not parse throws
        /// before anything is cleared, and "Transparent" yields an empty tree.
        /// </summary>
        public void GetColors( object param )
        {
            if (Dataset == null)
                return;
        
            Color col= Colors.Transparent;
            
            if (param != null)
                col = (Color)System.Windows.Media.ColorConverter.ConvertFromString(param.ToString());

        	FirstGeneration.Children.Clear();    
		       		    
            foreach (Variable var in Dataset.Variables)
            {
                foreach (DataModel.Data.DataFiles.Variables.VariableContent entry in var.Values.ToList())
                {
                    if (param == null)
                    {
                        Color color = entry.Color;

                        if (entry.Color != Colors.Transparent)
                        {

                            // Labels drop "-∞", keep at most 20 characters, and get "..." when the
                            // unmodified content is longer than 20. A 25-character value gives its
                            // first 20 characters plus "..."; a 21-character value containing "-∞"
                            // shrinks to 19 characters and still gets "..." because the length
                            // test uses the original text.
                            string nameShort = entry.Content.ToString().Replace("-∞", "");
                            nameShort = nameShort.Substring(0, nameShort.Length< 20 ? nameShort.Length: 20);

                            if (entry.Content.ToString().Length > 20)
                                nameShort = nameShort + "...";

                            // The node keeps the entry's Index, which ExecuteNode uses as the row
                            // to show, and its owning variable, used to find the column.
                            ColorNodeVM newNode = new ColorNodeVM(nameShort, entry.Index, new SolidColorBrush(entry.Color));

                    		newNode.Variable = var;
                    		FirstGeneration.Children.Add(newNode);
                        }
                    }
                    else
                    {
                        Color color = entry.Color;

                        if (entry.Color != Colors.Transparent && entry.Color == col)
                        {

                            string nameShort = entry.Content.ToString().Replace("-∞", "");
                            nameShort = nameShort.Substring(0, nameShort.Length < 20 ? nameShort.Length : 20);

                            if (entry.Content.ToString().Length > 20)
                                nameShort = nameShort + "...";

                            ColorNodeVM newNode = new ColorNodeVM(nameShort, entry.Index, new SolidColorBrush(entry.Color));

                            newNode.Variable = var;
                            FirstGeneration.Children.Add(newNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Being async void, callers get control back at the first await and cannot observe
        /// completion or exceptions. Steps: locate the variable's column in the active grid, scroll
        /// to the unsorted row and the column, pause, then, if the grid is sorted, find where the
        /// entry now sits and scroll there.
        /// </summary>
        public async void ExecuteNode(ColorNodeVM Node)
        {
            this.CurrentNode = Node;

            // Assumes the selected tab is a DatasetTabItemVM; the direct cast throws for any other
            // tab type.
            DataGridVM grid = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;
            
            int colInd = grid.Dataset.Variables.IndexOf(Node.Variable);

            // If we do not find the column (e.g. the dataset has been changed) abort
            if (colInd == -1)
                return;

            // The sorted index of the searched node
            int sortedIndex = Node.Index;

            // Bring into view the searched row and column            
            grid.View.Grid.BringRowIntoView(Node.Index);
            grid.View.Grid.BringColumnIntoView(colInd);

            // Pauses half a second after scrolling before VisibleColumns is read below.
            await Task.Delay(500);

            // Matches by position in the variable list rather than by the Variable reference
            // itself.
            Column col = grid.View.Grid.VisibleColumns.FirstOrDefault(c => grid.Dataset.Variables.IndexOf(c.Variable) == colInd);

            // If the column is not among the visible ones, only the first scroll takes effect.
            if (col != null)
            {
                // Force the update of the cells otherwise they are still empty while we retrieve the sorted index
                col.UpdateVisibleCells();

                // If the column is sorted
                if (grid.View.Grid.Dataset.SortDescriptions.Count > 0)
                {
                    // Get the cells entire column
                    List<object> values = col.View.ToList();

                    // Find the index of the variable content in the colun of sorted cells                    
                    sortedIndex = values.FindIndex((v => ((VariableContent)v).Index == Node.Index));
                }
                // With no sort descriptions, sortedIndex is still Node.Index, so this repeats the
                // earlier row scroll.
                grid.View.Grid.BringRowIntoView(sortedIndex);
            }
        }

        #endregion
        #region FilterVM

        /// <summary>
        /// Resets every node to visible first, then sorts the second-level nodes into passing and
        /// failing lists and hides the failing ones.
        /// </summary>
        protected override void ApplyFilter(string Filter)
        {
            PreviewFilter(string.Empty);

            // Only nodes two levels below FirstGeneration are tested; first-level nodes are never
            // touched here.
            var folders = FirstGeneration.Children.SelectMany(c => c.Children);

            var SelectedNodes = new List<NodeVM>();
            var NotSelectedNodes = new List<NodeVM>();

            foreach (NodeVM node in folders)
                if (NodePassesFilter(node, Filter))
                    SelectedNodes.Add(node);
                else
                    NotSelectedNodes.Add(node);
            // Passing nodes stay visible from the reset above, so only failing ones need changing.
            foreach (NodeVM node in NotSelectedNodes)
                node.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets each second-level node visible or collapsed by NodePassesFilter, so it both hides
        /// and restores; does nothing before FirstGeneration exists.
        /// </summary>
        protected override void PreviewFilter(string Filter)
        {
            if (FirstGeneration == null)
                return;

            var folders = FirstGeneration.Children.SelectMany(c => c.Children);

            foreach (NodeVM node in folders)
            {
                if (NodePassesFilter(node, Filter))
                {
                    node.Visibility = Visibility.Visible;
                }
                else
                {
                    node.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
    }
}
