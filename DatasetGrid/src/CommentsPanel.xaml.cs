/*
 * Declares the bindable settings of a comments panel: four commands set by the host, the comment
 * collection it lists, and three strings for the placeholder, the text being written and the
 * button caption. Each CLR property only wraps GetValue and SetValue on its registered field, so
 * bindings, styles and code all share one stored value. Any logic belongs in property metadata
 * rather than in the setters, because WPF bindings bypass the wrappers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataModel.Data.DataFiles.Variables;
using Utilities.Collections;

namespace DatasetGrid
{
    /// <summary>
    /// The comments of a cell or a column: one row per comment with edit and delete, a text box
    /// (messageTxt) to write a new one or the edited text, and a post button whose parameter is
    /// that text.
    /// </summary>
    public partial class CommentsPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so each command is null until the host sets or binds one,
        /// and no callback runs when it changes.
        /// </summary>
        public static readonly DependencyProperty PostCommentCommandProperty = DependencyProperty.Register(nameof(PostCommentCommand), typeof(ICommand), typeof(CommentsPanel));
        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(CommentsPanel));
        public static readonly DependencyProperty EditCommentCommandProperty = DependencyProperty.Register(nameof(EditCommentCommand), typeof(ICommand), typeof(CommentsPanel));
        public static readonly DependencyProperty DeleteCommentCommandProperty = DependencyProperty.Register(nameof(DeleteCommentCommand), typeof(ICommand), typeof(CommentsPanel));
        /// <summary>
        /// The collection also starts as null and has no change callback; nothing here creates one.
        /// </summary>
        public static readonly DependencyProperty CommentsProperty = DependencyProperty.Register(nameof(Comments), typeof(HashedObservableCollection<VariableComment>), typeof(CommentsPanel));
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(CommentsPanel));
        /// <summary>
        /// Binds two-way by default, so a binding without a Mode still writes the typed text back
        /// to its source; the default is an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty CommentTextProperty = DependencyProperty.Register(nameof(CommentText), typeof(string), typeof(CommentsPanel), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// "Add Comment" applies only while no local value, style or binding supplies another;
        /// ClearValue brings it back.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(nameof(ButtonText), typeof(string), typeof(CommentsPanel), new PropertyMetadata("Add Comment"));

        public ICommand PostCommentCommand
        {
            get { return (ICommand)GetValue(PostCommentCommandProperty); }
            set { SetValue(PostCommentCommandProperty, value); }
        }

        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        public ICommand EditCommentCommand
        {
            get { return (ICommand)GetValue(EditCommentCommandProperty); }
            set { SetValue(EditCommentCommandProperty, value); }
        }

        public ICommand DeleteCommentCommand
        {
            get { return (ICommand)GetValue(DeleteCommentCommandProperty); }
            set { SetValue(DeleteCommentCommandProperty, value); }
        }

        public HashedObservableCollection<VariableComment> Comments
        {
            get { return (HashedObservableCollection<VariableComment>)GetValue(CommentsProperty); }
            set { SetValue(CommentsProperty, value); }
        }

        /// <summary>
        /// Shown in the text box while it is empty.
        /// </summary>
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public string CommentText
        {
            get { return (string)GetValue(CommentTextProperty); }
            set { SetValue(CommentTextProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public CommentsPanel()
        {
            // Loads the panel's XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
