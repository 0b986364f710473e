/*
 * Implements the header cell of one grid column: it sorts the column on click, builds column
 * selections with Ctrl and Shift, reorders columns by drag and drop, and hosts a comment popup for
 * the column's variable. Mouse-down records an anchor point, and that anchor is shared state.
 * Mouse-move turns it into a drag once the pointer travels far enough, while mouse-up turns it
 * into a sort or a selection change. The comment commands edit Column.Variable.Comments and then
 * call ColumnHeader_Loaded again, which rebuilds the comment adorner and the placeholder text.
 * Most handlers dereference Column.Owner, so Column must be set before the header is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommonWPF;
using DataModel.Data;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DatasetGrid.Commands;

namespace DatasetGrid
{
    public partial class ColumnHeader : Border
    {
        #region Fields

        /// <summary>
        /// Fixed header height, assigned in the constructor before InitializeComponent runs.
        /// </summary>
        public const int HEIGHT = 46;

        /// <summary>
        /// Comment being edited; OnPostComment matches it by username, text and date to find the
        /// entry to overwrite.
        /// </summary>
        private VariableComment EditedComment;

        /// <summary>
        /// True between OnEditCommand and the next post, which switches posting from adding a
        /// comment to replacing one.
        /// </summary>
        private bool IsEditMode;

        private CommentAdorner _commentAdorner;
        private DragAdorner _dragAdorner;

        private AdornerLayer _dragAdornerLayer;

        /// <summary>
        /// Pointer position captured on left mouse-down; while it has a value, mouse-move may start
        /// a drag, and it is cleared on mouse-up, mouse-leave and after a drag.
        /// </summary>
        private Point? _anchorPoint;

        #endregion

        #region Public Properties

        public Column Column
        {
            get { return (Column)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register(
                "Column",
                typeof(Column),
                typeof(ColumnHeader));

        #region DragHeaderLocation

        /// <summary>
        /// Which half of this header a dragged column is over: Left or Right while a drag hovers,
        /// Stretch once the drag leaves or ends; defaults to Center.
        /// </summary>
        public HorizontalAlignment DragHeaderLocation
        {
            get { return (HorizontalAlignment)GetValue(DragHeaderLocationProperty); }
            set { SetValue(DragHeaderLocationProperty, value); }
        }

        public static readonly DependencyProperty DragHeaderLocationProperty =
            DependencyProperty.Register(
                "DragHeaderLocation",
                typeof(HorizontalAlignment),
                typeof(ColumnHeader),
                new PropertyMetadata(HorizontalAlignment.Center));

        #endregion

        #region SortInfo

        public DataModel.Data.SortInfo SortInfo
        {
            get { return (DataModel.Data.SortInfo)GetValue(SortInfoProperty); }
            set { SetValue(SortInfoProperty, value); }
        }

        public static readonly DependencyProperty SortInfoProperty =
            DependencyProperty.Register(
                "SortInfo",
                typeof(DataModel.Data.SortInfo),
                typeof(ColumnHeader));

        #endregion

        #region IsCommentsVisible

        public bool IsCommentsVisible
        {
            get { return (bool)GetValue(IsCommentsVisibleProperty); }
            set { SetValue(IsCommentsVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsCommentsVisibleProperty =
            DependencyProperty.Register(
                "IsCommentsVisible",
                typeof(bool),
                typeof(ColumnHeader));

        #endregion

        public ICommand PostCommentCommand
        {
            get { return (ICommand)GetValue(PostCommentCommandProperty); }
            set { SetValue(PostCommentCommandProperty, value); }
        }

        public static readonly DependencyProperty PostCommentCommandProperty =
            DependencyProperty.Register(
                "PostCommentCommand",
                typeof(ICommand),
                typeof(ColumnHeader));

        public ICommand EditCommentCommand
        {
            get { return (ICommand)GetValue(EditCommentCommandProperty); }
            set { SetValue(EditCommentCommandProperty, value); }
        }

        public static readonly DependencyProperty EditCommentCommandProperty =
            DependencyProperty.Register(
                "EditCommentCommand",
                typeof(ICommand),
                typeof(ColumnHeader));

        public ICommand DeleteCommentCommand
        {
            get { return (ICommand)GetValue(DeleteCommentCommandProperty); }
            set { SetValue(DeleteCommentCommandProperty, value); }
        }

        public static readonly DependencyProperty DeleteCommentCommandProperty =
            DependencyProperty.Register(
                "DeleteCommentCommand",
                typeof(ICommand),
                typeof(ColumnHeader));

        public ICommand ClosePopupCommand
        {
            get { return (ICommand)GetValue(ClosePopupCommandProperty); }
            set { SetValue(ClosePopupCommandProperty, value); }
        }

        public static readonly DependencyProperty ClosePopupCommandProperty =
            DependencyProperty.Register(
                "ClosePopupCommand",
                typeof(ICommand),
                typeof(ColumnHeader));

        /// <summary>
        /// The setter toggles the post command's executable state from the text held before
        /// assignment, then stores the new value.
        /// </summary>
        public string CommentText
        {
            get { return (string)GetValue(CommentTextProperty); }
            set
            {
                if (!string.IsNullOrEmpty(CommentText))
                {
                    ((Command)PostCommentCommand).CanExecute(true);
                }
                else
                {
                    ((Command)PostCommentCommand).CanExecute(false);
                }
                SetValue(CommentTextProperty, value);
            }
        }

        public static readonly DependencyProperty CommentTextProperty =
            DependencyProperty.Register(
                "CommentText",
                typeof(string),
                typeof(ColumnHeader));

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(
                "PlaceholderText",
                typeof(string),
                typeof(ColumnHeader));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register(
                "ButtonText",
                typeof(string),
                typeof(ColumnHeader),
                new PropertyMetadata("Add Comment"));

        /// <summary>
        /// Optional callback invoked after every successful post or save of a comment.
        /// </summary>
        public Action PostedComment { get; set; }

        #endregion

        public ColumnHeader()
        {
            Height = HEIGHT;
            InitializeComponent();
            MouseMove += ColumnHeaderMouseMove;
            PreviewDrop += ColumnHeaderDrop;
            PreviewDragOver += ColumnHeader_DragOver;
            PreviewDragLeave += ColumnHeader_DragLeave;
            MouseLeftButtonDown += ColumnHeader_MouseDown;
            MouseLeave += ColumnHeader_MouseLeave;
            MouseLeftButtonUp += ColumnHeader_MouseUp;
            Loaded += ColumnHeader_Loaded;
            // Posting is allowed only when the command parameter's string form is non-empty.
            PostCommentCommand = new Command(OnPostComment,(x) =>
            {
                if (!string.IsNullOrEmpty(x.ToString()))
                {
                    return true;
                }
                return false;
            });

            ClosePopupCommand = new Command(OnClosePopup, (x) => true);

            // Edit and delete are enabled only for comments whose Username equals the current
            // Windows user name.
            EditCommentCommand = new Command(OnEditCommand, (x) => IsMyUser(x));
            DeleteCommentCommand = new Command(OnDeleteCommand, (x) => IsMyUser(x));
        }

        /// <summary>
        /// Finds the comment equal in username, text and date to the parameter; with duplicates the
        /// last match wins. It removes that entry, then refreshes the adorner and placeholder
        /// through ColumnHeader_Loaded.
        /// </summary>
        private void OnDeleteCommand(object obj)
        {
            VariableComment comment = obj as VariableComment;

            int idx = -1;
            for (int i = 0; i < Column.Variable.Comments.Count; i++)
            {
                VariableComment c = Column.Variable.Comments[i];
                if (c.Username == comment.Username && c.Comment == comment.Comment &&
                                     c.Date == comment.Date)
                {
                    idx = i;
                }
            }
            Column.Variable.Comments.RemoveAt(idx);
            ColumnHeader_Loaded(this, null);
        }

        /// <summary>
        /// Enters edit mode: the comment's text fills the input box, the button reads "Save", and
        /// the caret moves to the end of the text so typing appends.
        /// </summary>
        private void OnEditCommand(object obj)
        {
            var comment = obj as VariableComment;
            IsEditMode = true;
            EditedComment = comment;
            CommentText = comment.Comment;
            ButtonText = "Save";
            var txtBox = (TextBox)commentsPanel.FindName("messageTxt");
            txtBox.Focus();
            txtBox.CaretIndex = txtBox.Text.Length;
        }

        /// <summary>
        /// Returns false for null or for a comment by another user, which disables the edit and
        /// delete commands for that comment.
        /// </summary>
        private bool IsMyUser(object comment)
        {
            if (comment == null)
            {
                return false;
            }
            if((comment as VariableComment).Username == Environment.UserName)
            {
                return true;
            }
            return false;
        }

        private void OnClosePopup(object obj)
        {
            IsCommentsVisible = false;
        }

        /// <summary>
        /// Adds a new comment with the current user and time, or in edit mode rewrites the text of
        /// each matching comment while keeping its original date. It then resets the input state
        /// and refreshes the adorner.
        /// </summary>
        private void OnPostComment(object obj)
        {
            var comment = new VariableComment(Environment.UserName, obj.ToString(), DateTime.Now);
            if (!IsEditMode)
            {
                Column.Variable.Comments.Add(comment);
            }
            else
            {
                foreach(var c in Column.Variable.Comments)
                {
                    if (c.Username == EditedComment.Username && c.Comment == EditedComment.Comment && c.Date == EditedComment.Date)
                    {
                        c.Comment = comment.Comment;
                        IsEditMode = false;
                    }
                }
                    
            }
            // Clears the input and restores the add-mode labels whichever branch ran.
            CommentText = string.Empty;
            PlaceholderText = "Reply";
            ButtonText = "Add Comment";
            ColumnHeader_Loaded(this, null);
            if (PostedComment != null)
            {
                PostedComment();
            }
        }

        /// <summary>
        /// Re-run after every comment change as well as on load: it removes any existing comment
        /// adorner and adds a fresh one when the variable has comments, so at most one is kept on
        /// the grid's adorner layer.
        /// </summary>
        public void ColumnHeader_Loaded(object sender, RoutedEventArgs e)
        {
            _dragAdornerLayer = AdornerLayer.GetAdornerLayer(Column.Owner);
            if (Column.Variable.Comments.Count > 0)
            {
                if (_commentAdorner != null)
                {
                    _dragAdornerLayer.Remove(_commentAdorner);
                }
                _commentAdorner = new CommentAdorner(this);
                _dragAdornerLayer.Add(_commentAdorner);
                _commentAdorner.MouseLeftButtonUp += commentAdorner_MouseLeftButtonUp;
                _commentAdorner.MouseEnter += _commentAdorner_MouseEnter;
                // With existing comments the input invites a reply; with none it asks for a first
                // comment.
                PlaceholderText = "Reply";
            }
            else
            {
                if (_commentAdorner != null)
                {
                    _dragAdornerLayer.Remove(_commentAdorner);
                }
                PlaceholderText = "Type comment";
            }
        }

        private void _commentAdorner_MouseEnter(object sender, MouseEventArgs e)
        {
            IsCommentsVisible = true;
        }

        /// <summary>
        /// Clicking the comment marker toggles the popup; hovering it only opens it.
        /// </summary>
        private void commentAdorner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsCommentsVisible = !IsCommentsVisible;
        }

        /// <summary>
        /// Puts focus in the message box as soon as the popup appears, then gives keyboard focus to
        /// the panel.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            var popup = (sender as Popup);
            var commentsPanel = (CommentsPanel)popup.Child;
            var txtBox = (TextBox)commentsPanel.FindName("messageTxt");
            txtBox.Focus();
            Keyboard.Focus(commentsPanel);
        }

        /// <summary>
        /// Starts true so a mouse-up with no matching mouse-down on this header does nothing.
        /// </summary>
        private bool _mouseDownHandled = true;

        /// <summary>
        /// Ignored while the dataset is loading. The first click of a double-click reaches mouse-up
        /// and runs a sort. On the second click, ClickCount is 2, so that sort is undone and the
        /// view refreshed before the double-click command runs.
        /// </summary>
        private void ColumnHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Column.Owner.Dataset.IsLoading)
                return;

            Column.Owner.Focus();

            _anchorPoint = NativeMethods.GetMousePosition();

            if (e.ClickCount == 2 && Column.Owner.HeaderDoubleClickCommand != null)
            {
                _mouseDownHandled = true;

                var oldSortDescription = Column.Owner.Dataset.SortDescriptions[Column.Variable];

                Column.Owner.DataManager.Undo();
                Column.Owner.View.Refresh();

                if (Column.Owner.HeaderDoubleClickCommand.CanExecute(this))
                {
                    Column.Owner.HeaderDoubleClickCommand.Execute(this);
                    return;
                }
            }
            else
            {
                // A single click leaves the sort to mouse-up, which can still be cancelled if a
                // drag starts and clears the anchor.
                _mouseDownHandled = false;
            }
        }

        private void ColumnHeader_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDownHandled)
                return;

            _anchorPoint = null;

            // Left Ctrl adds this column to the selection and makes it the Shift anchor, without
            // sorting.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                Column.Owner.SelectedColumns.Add(Column.Variable);
                Column.Owner.ShiftAnchoredVariable = Column.Variable;
                return;
            }

            // Left Shift selects the inclusive range between the anchor and this column, then
            // still falls through to sorting. Example: anchor at index 5 and click at index 2 swap
            // to 2..5, so four variables are selected.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                // With no anchor yet, this column becomes the anchor and is selected alone.
                if (Column.Owner.ShiftAnchoredVariable == null)
                {
                    Column.Owner.ShiftAnchoredVariable = Column.Variable;
                    Column.Owner.SelectedColumns.Add(Column.Variable);
                }
                else
                {
                    var i1 = Column.Owner.Dataset.Variables.IndexOf(Column.Owner.ShiftAnchoredVariable);
                    var i2 = Column.Owner.Dataset.Variables.IndexOf(Column.Variable);

                    if (i1 > i2)
                    {
                        var tmp = i1;
                        i1 = i2;
                        i2 = tmp;
                    }

                    Column.Owner.SelectedColumns.Clear();
                    for (var index = i1; index <= i2; ++index)
                    {
                        Column.Owner.SelectedColumns.Add(Column.Owner.Dataset.Variables[index]);
                    }
                }
            }

            // Reset before sorting so a second mouse-up without a new mouse-down is ignored.
            _mouseDownHandled = true;

            // The third argument is false while Right Ctrl is held. The action runs through the
            // DataManager, which the double-click path later undoes, and is recorded in the
            // dataset's action list.
            var action = new SortAction(
                Column.Owner.Dataset,
                Column.Variable,
                !Keyboard.IsKeyDown(Key.RightCtrl));
            Column.Owner.DataManager.Execute(action);

            Column.Owner.Dataset.Actions.Add(action);
        }

        /// <summary>
        /// Marks the click handled so the Click routed event stops bubbling to ancestors.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void ColumnHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            _anchorPoint = null;
        }

        /// <summary>
        /// Starts a drag only after a mouse-down anchor exists and the pointer has moved at least 5
        /// units on either axis; smaller moves still count as a click.
        /// </summary>
        [SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
        private void ColumnHeaderMouseMove(object sender, MouseEventArgs e)
        {
            if (!_anchorPoint.HasValue)
                return;

            var curPoint = NativeMethods.GetMousePosition();
            var differenceVector = curPoint - _anchorPoint;
            if (Math.Abs(differenceVector.Value.X) < 5 &&
                Math.Abs(differenceVector.Value.Y) < 5)
                return;

            var grid = Column.Owner;

            _dragAdornerLayer = AdornerLayer.GetAdornerLayer(Column.Owner);

            // A half-transparent copy of this header serves as the drag visual, shown through a
            // DragAdorner on the grid's adorner layer.
            var dragSource = new ColumnHeader
            {
                Column = Column,
                Width = ActualWidth,
                Height = ActualHeight,
                Opacity = 0.5,
            };

            dragSource.GiveFeedback += DragAdornerGiveFeedback;

            _dragAdorner = new DragAdorner(this, dragSource);
            _dragAdornerLayer.Add(_dragAdorner);

            // The payload carries this header, the owning grid, the variable name as plain text,
            // and an array holding the variable; the drop and drag-over handlers read the header
            // and grid entries.
            var data = new DataObject("Column", this);
            data.SetData("SourceGrid", grid);
            data.SetData(DataFormats.Text, Column.Variable.Name);
            data.SetData("Variables", new[] { Column.Variable });

            // DoDragDrop blocks until the drop completes or is cancelled, so the cleanup below
            // runs once the drag is over.
            DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Move);

            _dragAdornerLayer.Remove(_dragAdorner);
            _dragAdorner = null;

            _anchorPoint = null;

            dragSource.GiveFeedback -= DragAdornerGiveFeedback;

            DragHeaderLocation = HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// Centres the drag adorner on the pointer. Example: a 100 by 46 adorner with the pointer
        /// at local (300, 20) is placed at (250, -3).
        /// </summary>
        private void DragAdornerGiveFeedback(
            object sender,
            GiveFeedbackEventArgs e)
        {
            if (_dragAdorner == null)
                return;

            var mPt = NativeMethods.GetMousePosition();
            var pt = PointFromScreen(mPt);
            _dragAdorner.UpdatePosition(
                new Point(
                    pt.X - _dragAdorner.ActualWidth / 2,
                    pt.Y - _dragAdorner.ActualHeight / 2));
        }

        /// <summary>
        /// Refuses the drop by default; it accepts a move only for a header payload from this same
        /// grid. It then marks Left or Right by the pointer's half, e.g. X = 59 on a 120-wide
        /// header gives Left.
        /// </summary>
        private void ColumnHeader_DragOver(
            object sender,
            DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            var data = e.Data as DataObject;
            if (data == null)
                return;

            var dropGrid = data.GetData("SourceGrid") as DataGrid;
            if (dropGrid == null || dropGrid != Column.Owner)
                return;

            var dragSource = data.GetData("Column") as ColumnHeader;
            if (dragSource == null)
                return;

            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            var point = e.GetPosition(this);
            if (point.X < ActualWidth / 2)
            {
                DragHeaderLocation = HorizontalAlignment.Left;
            }
            else
            {
                DragHeaderLocation = HorizontalAlignment.Right;
            }
        }

        private void ColumnHeader_DragLeave(
            object sender,
            DragEventArgs e)
        {
            DragHeaderLocation = HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// Dropping a header on itself is consumed without action, and drops from another grid or
        /// without a header payload are ignored.
        /// </summary>
        private void ColumnHeaderDrop(
            object sender,
            DragEventArgs e)
        {
            var data = e.Data as DataObject;

            var dndGrid = data.GetData("SourceGrid") as DataGrid;
            if (dndGrid == null || dndGrid != Column.Owner)
                return;

            var dragSource = data.GetData("Column") as ColumnHeader;
            if (dragSource == this)
            {
                e.Handled = true;
                return;
            }

            if (dragSource == null)
                return;

            var oldIndex = dndGrid.Dataset.Variables.IndexOf(
                dragSource.Column.Variable);
            var newIndex = dndGrid.Dataset.Variables.IndexOf(
                Column.Variable);

            // Example: with variables A, B, C, D, dragging A (index 0) onto C (index 2) makes the
            // target 1, and a right-half drop raises it to 2.
            if (oldIndex < newIndex)
                --newIndex;

            if (DragHeaderLocation == HorizontalAlignment.Right)
                ++newIndex;

            DragHeaderLocation = HorizontalAlignment.Stretch;
            // The move runs through the DataManager and is recorded in the dataset's action list,
            // like sorts; ClearFiltersOnHide is copied from the grid's setting.
            var action = new VariableMoveAction(dndGrid.Dataset, dndGrid.Dataset.Variables, oldIndex, newIndex) { ClearFiltersOnHide = Column.Owner.ClearFiltersOnVariableRemoval };
            Column.Owner.DataManager.Execute(action);
            dndGrid.Dataset.Actions.Add(action);

            e.Handled = true;
        }
    }
}
