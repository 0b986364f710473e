/*
 * Builds a two-level tree of the dataset's comments: one folder per variable, holding a node for
 * each variable-level comment and each value-level comment, and ties each node to the data grid in
 * the selected tab. Assigning Dataset rebuilds the tree through GetComments. Executing a node,
 * directly or through the previous and next commands, scrolls the grid to the comment's column and
 * row, maps the row through any active sort, and opens the header's comments or the cell's popup.
 * CurrentNode records the last executed node and is where navigation steps from. DeleteComment
 * rebuilds the comment text from the node label to find and remove the current user's matching
 * comment, while the filter overrides show or hide comment nodes only.
 */
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Grids;
using Data_Viewer.ViewModels.Trees.Nodes;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommonWPF.Extensions;
using System.Windows.Threading;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.ViewModels.Tabs;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// The view model for displaying comments in a tree.
    /// </summary>
    public class ConversationTreeVM : FilterableTreeVM
    {
        private Dataset _dataset;
        private Utilities.Collections.BulkObservableCollection<FolderNodeVM> _variables;
        /// <summary>
        /// Both commands are created on the first read of their properties and reused afterwards.
        /// </summary>
        private ICommand _previousCommentCommand;
        private ICommand _nextCommentCommand;

        public Dataset Dataset
        {
            get { return _dataset; }
            // FirstGeneration must already exist here, because GetComments clears its children;
            // the constructor creates it before assigning Dataset.
            set
            {
                _dataset = value;
                if (_dataset != null)
                {
                    FilterVM.Text = _dataset.VariableViewFilter;
                    GetComments();
                }
                else
                {
                    // A null dataset clears the filter text but leaves the existing nodes in the
                    // tree.
                    FilterVM.Text = string.Empty;
                }
            }
        }

        public Utilities.Collections.BulkObservableCollection<FolderNodeVM> Variables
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

        public ICommand PreviousCommentCommand
            => _previousCommentCommand ?? (_previousCommentCommand = new ExecuteCommands(param => GoToPreviousComment(param), true));

        public ICommand NextCommentCommand
            => _nextCommentCommand ?? (_nextCommentCommand = new ExecuteCommands(param => GoToNextComment(param), true));

        /// <summary>
        /// Last executed comment node; ExecuteNode sets it, and the navigation methods step from
        /// its position in the flattened comment list.
        /// </summary>
        private CommentNodeVM CurrentNode { get; set; }

        public ConversationTreeVM(Dataset Dataset)
        {
            ItemsAreDraggable = false;
            Variables = new Utilities.Collections.BulkObservableCollection<FolderNodeVM>();
            FirstGeneration = new NodeVM();
            // Assigned through the property so that the filter text is set and the tree is built,
            // which needs FirstGeneration from the line above.
            this.Dataset = Dataset;
            ContextMenu = new ConversationTreeContextMenu() { Tree = this };

            NodeExecuteCommand = new CommonWPF.Commands.DelegateCommand<CommentNodeVM>(ExecuteNode);
            NodeSelectCommand = new CommonWPF.Commands.DelegateCommand<CommentNodeVM>(OnNodeSelect);
        }

        private void GoToPreviousComment(object param)
        {
            // Comments are flattened in tree order, each variable folder's children in turn, so
            // stepping crosses from one variable to the next.
            List<NodeVM> Comments = new List<NodeVM>();
            if (FirstGeneration.Children.Count > 0)
            {
                foreach (NodeVM child in FirstGeneration.Children)
                {
                    Comments.AddRange(child.Children.ToList());
                }
            }

            if (Comments.Count == 0) return;

            // With no current node, the first comment is taken as current, so the step below lands
            // on the last comment.
            if (CurrentNode == null)
            {
                CurrentNode = ((CommentNodeVM)Comments[0]);
            }

            int index = -1;
            int curIndex = Comments.IndexOf(CurrentNode);

            // Wraps around: from the first comment, or from a node no longer in the list (IndexOf
            // gives -1), it goes to the last. With three comments and the current at 0, index
            // becomes 2.
            if (curIndex <= 0)
                index = Comments.Count - 1;
            else
                index = curIndex - 1;

            // Every comment is deselected first so only the target ends up selected; ExecuteNode
            // then makes it the current node.
            Comments.ForEach(n => n.IsSelected = false);

            CommentNodeVM comment = (CommentNodeVM)Comments[index];
            comment.IsSelected = true;

            ExecuteNode(comment);
        }

        private void GoToNextComment(object param)
        {
            List<NodeVM> Comments = new List<NodeVM>();

            if (FirstGeneration.Children.Count > 0)
            {
                foreach (NodeVM child in FirstGeneration.Children)
                {
                    Comments.AddRange(child.Children.ToList());
                }
            }

            if (Comments.Count == 0) return;

            // With no current node, the first comment becomes current, so the first step selects
            // the second comment, or the first again when it is the only one.
            if (CurrentNode == null)
            {
                CurrentNode = ((CommentNodeVM)Comments[0]);
            }

            int index = -1;
            int curIndex = Comments.IndexOf(CurrentNode);

            // From the last comment it wraps to 0; a current node missing from the list gives
            // curIndex -1, so index also becomes 0. With three comments and the current at 1,
            // index becomes 2.
            if (curIndex == Comments.Count - 1)
                index = 0;
            else
                index = curIndex + 1;

            Comments.ForEach(n => n.IsSelected = false);

            CommentNodeVM comment = (CommentNodeVM)Comments[index];
            comment.IsSelected = true;

            ExecuteNode(comment);
        }

        /// <summary>
        /// Rebuilds the tree from scratch: one FolderNodeVM per variable that has comments, with
        /// its variable-level comments first and then value-level comments in the order of Values.
        /// </summary>
        public void GetComments()
        {
            FirstGeneration.Children.Clear();

            foreach (Variable v in Dataset.Variables)
            {
                // A variable whose Comments is null is skipped even when its values carry
                // comments.
                if (v.Comments == null) continue;

                if (v.Comments.Count > 0 || v.Values.ToList().Any(content => content.Comments != null && content.Comments.Count > 0))
                {
                    FolderNodeVM parent = new FolderNodeVM();

                    parent.Name = v.Name;

                    if (v.Comments.Count > 0)
                    {
                        foreach (VariableComment comment in v.Comments)
                        {
                            // The label is the first 20 characters, an ellipsis when the comment
                            // is longer, then the username; a 25-character comment by user u
                            // becomes its first 20 characters followed by "... - u". DeleteComment
                            // depends on this form to find the comment again.
                            string commentStr = comment.Comment.Substring(0, comment.Comment.Length < 20 ? comment.Comment.Length : 20);
                            if (comment.Comment.Length > 20) commentStr += "...";

                            commentStr += $" - {comment.Username}";

                            // Index -1 marks a variable-level comment, which ExecuteNode and
                            // DeleteComment handle through the column header.
                            CommentNodeVM node = new CommentNodeVM(commentStr, -1);
                            node.Variable = v;

                            parent.Children.Add(node);
                        }
                    }

                    if (v.Values.ToList().Any(content => content.Comments != null && content.Comments.Count > 0))
                    {
                        foreach (VariableContent value in v.Values.ToList())
                        {
                            if (value.Comments != null && value.Comments.Count > 0)
                            {
                                foreach (VariableComment comment in value.Comments)
                                {
                                    string commentStr = comment.Comment.Substring(0, comment.Comment.Length < 20 ? comment.Comment.Length : 20);
                                    if (comment.Comment.Length > 20) commentStr += "...";

                                    commentStr += $" - {comment.Username}";

                                    // The node stores the value's own Index, its position in
                                    // unsorted data; the displayed row is looked up later when a
                                    // sort is active.
                                    CommentNodeVM node = new CommentNodeVM(commentStr, value.Index);
                                    node.Variable = v;

                                    parent.Children.Add(node);
                                }
                            }
                        }
                    }

                    FirstGeneration.Children.Add(parent);
                }
            }
        }

        /// <summary>
        /// Removes one of the current user's comments matching the node from the grid, then removes
        /// the node. The grid comes from the selected tab, which must be a DatasetTabItemVM.
        /// </summary>
        public void DeleteComment(CommentNodeVM Node)
        {
            DataGridVM grid = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;

            int colInd = grid.Dataset.Variables.IndexOf(Node.Variable);

            // If the variable is not in the grid's dataset, nothing is deleted and the node stays.
            if (colInd == -1) return;

            try
            {
                if (Node.Index == -1)
                {
                    foreach (DatasetGrid.Column col in grid.View.Grid.VisibleColumns)
                    {
                        // A column is matched by the column index of its first visible cell.
                        if (col.VisibleCells[0].CellInfo.ColIndex == colInd)
                        {
                            DatasetGrid.ColumnHeader header = col.FindChild<DatasetGrid.ColumnHeader>();

                            if (header != null)
                            {
                                int Index = -1;

                                string str = null;

                                // A truncated label holds the comment's first 20 characters;
                                // otherwise the text before the first " - " is taken as the whole
                                // comment.
                                if (Node.Name.Contains("... -"))
                                {
                                    str = Node.Name.Substring(0, 20);
                                }
                                else
                                {
                                    str = Node.Name.Split(new string[] { " - " }, StringSplitOptions.None)[0];
                                }

                                for (int i = 0; i < col.Variable.Comments.Count; i++)
                                {
                                    VariableComment comment = col.Variable.Comments[i];

                                    // A comment matches on its full text or on its first 20
                                    // characters, and only when it belongs to
                                    // Environment.UserName. The loop keeps the last match, so of
                                    // several identical comments only the last one is removed.
                                    if ((comment.Comment == str || (comment.Comment.Length > 20 && comment.Comment.Substring(0, 20) == str)) && comment.Username == Environment.UserName)
                                    {
                                        Index = i;
                                    }
                                }

                                if (Index != -1) col.Variable.Comments.RemoveAt(Index);
                            }

                            // Reloads the header so it shows the changed comment list.
                            header.ColumnHeader_Loaded(null, null);
                        }
                    }
                }
                else
                {
                    int sortedIndex = Node.Index;

                    // Cells are addressed by displayed row, so with a sort active the node's value
                    // index is mapped to its position in the column's sorted view. A value with
                    // Index 7 shown third in the view gives sortedIndex 2.
                    if (grid.View.Grid.Dataset.SortDescriptions.Count > 0)
                    {
                        DatasetGrid.Column sortCol = grid.View.Grid.VisibleColumns.FirstOrDefault(c => grid.Dataset.Variables.IndexOf(c.Variable) == colInd);

                        // If the value is not in the view, FindIndex gives -1 and no cell matches
                        // below.
                        if (sortCol != null) sortedIndex = sortCol.View.ToList().FindIndex(v => ((VariableContent)v).Index == Node.Index);
                    }

                    foreach (DatasetGrid.Cell cell in grid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                    {
                        if (cell.CellInfo.RowIndex == sortedIndex && cell.CellInfo.ColIndex == colInd)
                        {
                            cell.InitializeCommentsPopup();

                            int Index = -1;

                            for (int i = 0; i < cell.Comments.Count; i++)
                            {
                                VariableComment comment = cell.Comments[i];

                                // For a truncated label the comment's first 20 characters must
                                // contain the label's first 20, so comments shorter than 20
                                // characters never match in this branch.
                                if (Node.Name.Contains("... -"))
                                {
                                    if (comment.Comment.Length >= 20 && comment.Comment.Substring(0, 20).Contains(Node.Name.Substring(0, 20)) && comment.Username == Environment.UserName)
                                    {
                                        Index = i;
                                    }
                                }
                                else
                                {
                                    // Cutting at the last " - " drops only the username, so
                                    // comment text that itself contains " - " still matches
                                    // exactly.
                                    string str = Node.Name.Substring(0, Node.Name.LastIndexOf(" - "));

                                    if (comment.Comment == str && comment.Username == Environment.UserName)
                                    {
                                        Index = i;
                                    }
                                }
                            }

                            if (Index != -1) cell.Comments.RemoveAt(Index);
                        }
                    }

                    DatasetGrid.Column column = grid.View.Grid.VisibleColumns.FirstOrDefault(c => grid.Dataset.Variables.IndexOf(c.Variable) == colInd);

                    if(column != null)
                    {
                        // Redraws the column's cells so the removed comment no longer shows.
                        column.UpdateVisibleCells();
                    }
                }
            }
            catch (Exception ex)
            {
                // On a failure the error is shown and the node stays, as its comment may remain.
                MessageBox.Show("Unable to delete comment." + ex.Message);
                return;
            }

            // The node leaves the tree even when nothing matched above.
            Node.Parent.Children.Remove(Node);
        }

        /// <summary>
        /// Callers get no task to await. The node is made current before any check, so navigation
        /// continues from it even when its variable is absent from the grid.
        /// </summary>
        public async void ExecuteNode(CommentNodeVM Node)
        {
            CurrentNode = Node;

            DataGridVM grid = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM;

            int colInd = grid.Dataset.Variables.IndexOf(Node.Variable);

            if (colInd == -1) return;

            int sortedIndex = Node.Index;

            // For a variable-level comment Node.Index is -1; the row is scrolled again below with
            // the sorted position once the column is found.
            grid.View.Grid.BringRowIntoView(Node.Index);

            grid.View.Grid.BringColumnIntoView(colInd);

            // Each 500 ms pause yields to the dispatcher, so the scrolling above is laid out
            // before VisibleColumns and VisibleCells are searched.
            await Task.Delay(500);

            DatasetGrid.Column col = grid.View.Grid.VisibleColumns.FirstOrDefault(c => grid.Dataset.Variables.IndexOf(c.Variable) == colInd);

            if (col != null)
            {
                col.UpdateVisibleCells();

                // With a sort active, the unsorted Index is replaced by the value's position in
                // the column's view, as in DeleteComment.
                if (grid.View.Grid.Dataset.SortDescriptions.Count > 0)
                {
                    List<object> values = col.View.ToList();

                    sortedIndex = values.FindIndex(v => ((VariableContent)v).Index == Node.Index);
                }

                grid.View.Grid.BringRowIntoView(sortedIndex);
            }

            await Task.Delay(500);

            // Any exception while opening is swallowed, so a failed jump leaves the grid scrolled
            // but shows no comments.
            try
            {
                // Variable-level comments open on the column header, and value comments open the
                // matching cell's popup.
                if (Node.Index == -1)
                {
                    foreach (DatasetGrid.Column column in grid.View.Grid.VisibleColumns)
                    {
                        if (column.VisibleCells[0].CellInfo.ColIndex == colInd)
                        {
                            DatasetGrid.ColumnHeader header = column.FindChild<DatasetGrid.ColumnHeader>();

                            if (header != null)
                            {
                                header.IsCommentsVisible = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (DatasetGrid.Cell cell in grid.View.Grid.VisibleColumns.SelectMany(c => c.VisibleCells))
                    {
                        if (cell.CellInfo.RowIndex == sortedIndex && cell.CellInfo.ColIndex == colInd)
                        {
                            cell.InitializeCommentsPopup();
                            cell.CommentsPopup.IsOpen = true;
                        }
                    }
                }
            }
            catch { }
        }

        private void OnNodeSelect(CommentNodeVM Node)
        {

        }

        /// <summary>
        /// Only comment nodes are filtered; folder nodes keep their visibility even when every
        /// child is hidden.
        /// </summary>
        protected override void ApplyFilter(string Filter)
        {
            // An empty filter makes every comment visible again before the nodes are split against
            // the filter, and those that fail are hidden.
            PreviewFilter(string.Empty);

            IEnumerable<NodeVM> Comments = FirstGeneration.Children.SelectMany(c => c.Children);

            List<NodeVM> include = new List<NodeVM>();
            List<NodeVM> exclude = new List<NodeVM>();

            foreach (NodeVM Comment in Comments)
            {
                if (NodePassesFilter(Comment, Filter))
                {
                    include.Add(Comment);
                }
                else
                {
                    exclude.Add(Comment);
                }
            }
            // Only failing comments change here; passing ones stay visible from the reset above.
            foreach (NodeVM Comment in exclude)
                Comment.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets each comment node Visible or Collapsed from NodePassesFilter and leaves the folders
        /// untouched.
        /// </summary>
        protected override void PreviewFilter(string Filter)
        {
            // Returns while the tree does not exist yet.
            if (FirstGeneration == null) return;

            IEnumerable<NodeVM> Comments = FirstGeneration.Children.SelectMany(c => c.Children);

            foreach (NodeVM Comment in Comments)
            {
                if (NodePassesFilter(Comment, Filter))
                {
                    Comment.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Comment.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
    }
}
