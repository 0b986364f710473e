/*
 * A WPF grid cell built on Border that shows a value as text inside an inner Grid, swaps in a
 * highlighting text block for search matches, and paints its background from selection state and a
 * user-picked color. Comments on the cell appear in a popup holding a comments panel, which is
 * built on first use; posting, editing and deleting act on the Comments collection, and a post
 * calls PostedComment with the owning grid's dataset variables. A second popup, also built on
 * first use, offers colors. The inner Grid holds the text element at index 0 and, while the cell
 * is commented, an orange corner triangle at index 1, and the highlight swap code depends on that
 * layout. Comments must be assigned before the comments popup is first built, because its Count is
 * read there.
 */
using CommonWPF.Extensions;
using CommonWPF.Views.TextBoxes;
using DataModel.Data.DataFiles.Variables;
using DatasetGrid.Commands;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Utilities.Collections;

namespace DatasetGrid
{
	public class Cell : Border
	{
		/// <summary>
		/// Created when the type initializes; running its constructor also assigns the shared
		/// SelectedBackColor and BorderColor statics.
		/// </summary>
		public static readonly Cell DEF_CELL = new Cell();

		/// <summary>
		/// Each change runs ContentsChanged, which turns the value into display text.
		/// </summary>
		public static readonly DependencyProperty ContentsProperty = DependencyProperty.Register("Contents", typeof(object), typeof(Cell), new PropertyMetadata(new PropertyChangedCallback(ContentsChanged)));
		/// <summary>
		/// IsSelected, IsFlagged and IsDistinctAlternate all recolor the cell through
		/// CellPropertyChanged and ColorCell.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(Cell), new PropertyMetadata(new PropertyChangedCallback(CellPropertyChanged)));
		public static readonly DependencyProperty IsFlaggedProperty = DependencyProperty.Register("IsFlagged", typeof(bool), typeof(Cell), new PropertyMetadata(new PropertyChangedCallback(CellPropertyChanged)));
		/// <summary>
		/// Defaults to false; each change adds or removes the corner triangle in
		/// CommentedPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty IsCommentedProperty = DependencyProperty.Register("IsCommented", typeof(bool), typeof(Cell), new PropertyMetadata(false, CommentedPropertyChanged));

		public static readonly DependencyProperty IsDistinctAlternateProperty = DependencyProperty.Register("IsDistinctAlternate", typeof(bool), typeof(Cell), new
		PropertyMetadata(new PropertyChangedCallback(CellPropertyChanged)));

		public static readonly DependencyProperty RowIndexProperty = DependencyProperty.Register("RowIndex", typeof(int), typeof(Cell), new PropertyMetadata());

		public static readonly DependencyProperty CommentsProperty = DependencyProperty.Register("Comments", typeof(HashedObservableCollection<VariableComment>),
		typeof(Cell), new PropertyMetadata(null));

		public static readonly DependencyProperty IsCommentsVisibleProperty = DependencyProperty.Register("IsCommentsVisible", typeof(bool), typeof(Cell), new PropertyMetadata(false));
		/// <summary>
		/// Transparent is the default and means no user color in ColorCell; this property has no
		/// change callback, so ApplyColor recolors by hand.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(Cell), new PropertyMetadata(Colors.Transparent));

		public const double HEIGHT = 24;
		public const double UNIFORM_PADDING = 0;
		public const double RENDER_HEIGHT = 24;

		private DataGrid _owner;

		static Color FlaggedColor = Color.FromRgb(255, 190, 190);
		static Color FlaggedSelectedColor = Color.FromRgb(255, 150, 150);
		static Color DistinctColor = Color.FromRgb(220, 220, 220);
		static Color DistinctSelectedColor = Color.FromRgb(180, 180, 180);
		/// <summary>
		/// Assigned in every constructor call rather than where it is declared.
		/// </summary>
		static Color SelectedBackColor;

		static Color BorderColor;
		static Color AlternateColor;

		/// <summary>
		/// _default always holds the plain text, _highlight is created on the first search hit, and
		/// TextChild points at whichever one is in the grid.
		/// </summary>
		private HighlightingTextBlock _highlight;
		public TextBlock _default;
		/// <summary>
		/// Set by OnEditComment and read by OnPostComment, which updates the stored comment instead
		/// of adding a new one.
		/// </summary>
		private bool IsEditMode;
		private VariableComment EditedComment;

		public object Contents
		{
			get { return GetValue(ContentsProperty); }
			set { SetValue(ContentsProperty, value); }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public bool IsFlagged
		{
			get { return (bool)GetValue(IsFlaggedProperty); }
			set { SetValue(IsFlaggedProperty, value); }
		}

		public bool IsCommented
		{
			get { return (bool)GetValue(IsCommentedProperty); }
			set { SetValue(IsCommentedProperty, value); }
		}

		private static void CommentedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var c = (Cell)sender;
			// WPF runs this callback only when the value actually changes, so adds and removes
			// alternate and the triangle lands after the text element at index 1.
			if (c.IsCommented)
			{
				c.GridChild.Children.Add(c.CommentsTriangle);
			}
			else
			{
				c.GridChild.Children.Remove(c.CommentsTriangle);
			}
		}

		public bool IsDistinctAlternate
		{
			get { return (bool)GetValue(IsDistinctAlternateProperty); }
			set { SetValue(IsDistinctAlternateProperty, value); }
		}

		public int RowIndex
		{
			get { return (int)GetValue(RowIndexProperty); }
			set { SetValue(RowIndexProperty, value); }
		}

		public HashedObservableCollection<VariableComment> Comments
		{
			get { return (HashedObservableCollection<VariableComment>)GetValue(CommentsProperty); }
			set { SetValue(CommentsProperty, value); }
		}

		public bool IsCommentsVisible
		{
			get { return (bool)GetValue(IsCommentsVisibleProperty); }
			set { SetValue(IsCommentsVisibleProperty, value); }
		}

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public Action<Cell, Variable, HashedObservableCollection<Variable>> PostedComment
		{
			get;
			set;
		}

		public Variable ParentVariable
		{
			get;
			set;
		}

		public DataGrid Owner
		{
			get
			{
				// Searches up the visual tree once and caches the result; if no DataGrid is found
				// yet, the next call searches again.
				if (_owner == null)
				{
					_owner = this.FindParent<DataGrid>();
				}
				return _owner;
			}
			set { _owner = value; }
		}

		public CellInfo CellInfo
		{
			get;
			set;
		}

		public Grid GridChild
		{
			get;
			set;
		}

		public TextBlock TextChild
		{
			get;
			private set;
		}

		public Popup CommentsPopup
		{
			get;
			set;
		}

		public CommentsPanel commentsPanel
		{
			get;
			set;
		}

		public Path CommentsTriangle
		{
			get;
			set;
		}

		public Popup ColorsPopup
		{
			get;
			set;
		}

		public ColorsPanel colorsPanel
		{
			get;
			set;
		}

		public Cell()
			: base()
		{
			SelectedBackColor = Color.FromRgb(223, 243, 244);
			BorderColor = Color.FromRgb(83, 195, 213);

			this.Padding = new Thickness(UNIFORM_PADDING, UNIFORM_PADDING, UNIFORM_PADDING, UNIFORM_PADDING);

			this.BorderThickness = new Thickness(1, 0, 0, 1);
			this.BorderBrush = new SolidColorBrush(BorderColor);

			this.Height = HEIGHT;

			TextBlock tb = new TextBlock()
			{
				VerticalAlignment = VerticalAlignment.Center,
				Padding = new Thickness(3)
			};
			TextChild = _default = tb;

			GridChild = new Grid();
			this.Child = GridChild;
			GridChild.Children.Add(TextChild);

			CommentsTriangle = new Path();

			PathGeometry triangleGeometry = new PathGeometry();
			PathFigureCollection triangleFigures = new PathFigureCollection();
			PathFigure triangleFigure = new PathFigure();
			triangleFigure.IsClosed = true;
			// The closed figure (0,0), (30,0), (30,30) is a right triangle in the top right
			// corner; Stretch.Fill scales it to 10 by 10.
			triangleFigure.StartPoint = new Point(0, 0);
			PathSegmentCollection triangleCollection = new PathSegmentCollection();
			triangleCollection.Add(new LineSegment(new Point(30, 0), true));
			triangleCollection.Add(new LineSegment(new Point(30, 30), true));
			triangleFigure.Segments = triangleCollection;
			triangleFigures.Add(triangleFigure);
			triangleGeometry.Figures = triangleFigures;
			CommentsTriangle.Data = triangleGeometry;
			CommentsTriangle.Fill = Brushes.Orange;
			CommentsTriangle.Height = 10;
			CommentsTriangle.Width = 10;
			CommentsTriangle.Stretch = Stretch.Fill;
			CommentsTriangle.HorizontalAlignment =
			System.Windows.HorizontalAlignment.Right;
			CommentsTriangle.VerticalAlignment = VerticalAlignment.Top;

			CommentsTriangle.MouseEnter += CommentsTriangle_MouseEnter;
		}

		void CommentsTriangle_MouseEnter(object sender, MouseEventArgs e)
		{
			InitializeCommentsPopup();
			// Hovering over an open popup does nothing; otherwise visibility is flipped and
			// applied, and because the Closed handler resets the flag to false, a hover normally
			// opens the popup.
			if (CommentsPopup.IsOpen)
			{
				//we do not want to refresh the menu
				return;
			}
			IsCommentsVisible = !IsCommentsVisible;
			CommentsPopup.IsOpen = IsCommentsVisible;
		}

		public void InitializeCommentsPopup()
		{
			if (CommentsPopup == null)
			{
				CommentsPopup = new Popup();
				commentsPanel = new CommentsPanel();

				CommentsPopup.Child = commentsPanel;

				// Posting is enabled only when the parameter's string form is not empty.
				commentsPanel.PostCommentCommand = new
				Command(new Action<Object>(OnPostComment), x =>
				{
					if (!String.IsNullOrEmpty(x.ToString()))
					{
						return true;
					}
					return false;
				});

				commentsPanel.CloseCommand = new Command(new
				Action<object>(OnCloseCommentsPopup), x => true);

				// Edit and delete are enabled only for comments whose Username equals the current
				// Windows user name, as checked by IsMyUser.
				commentsPanel.EditCommentCommand = new
				Command(new Action<object>(OnEditComment), (x) =>
				{
					return IsMyUser(x);

				});

				commentsPanel.DeleteCommentCommand = new
				Command(new Action<object>(OnDeleteComment), x =>
				{
					return IsMyUser(x);
				});

				// With StaysOpen false, a click outside closes the popup, which raises Closed and
				// clears IsCommentsVisible.
				CommentsPopup.StaysOpen = false;
				CommentsPopup.Placement =
				PlacementMode.Right;

				CommentsPopup.Opened += CommentsPopup_Opened;
				CommentsPopup.Closed += CommentsPopup_Closed;

				// The panel gets the same collection instance that the post, edit and delete
				// handlers change.
				commentsPanel.Comments = Comments;

				// The placeholder is chosen only here, once: "Type comment" when there are no
				// comments, else "Reply"; OnPostComment later sets "Reply".
				if (Comments.Count == 0)
				{
					commentsPanel.PlaceholderText = "Type comment";
				}
				else
				{
					commentsPanel.PlaceholderText = "Reply";
				}

				this.AddVisualChild(CommentsPopup);
			}
		}

		private void OnDeleteComment(Object obj)
		{
			var comment = obj as VariableComment;
			var deleteIndex = -1;
			// A comment matches when username, text and date are all equal; the loop does not stop
			// at the first match, so with duplicates the last one is removed.
			for (int i = 0; i < Comments.Count; i++)
			{
				var singleComment = Comments[i];
				if (singleComment.Username == comment.Username && singleComment.Comment == comment.Comment)
				{
					if (singleComment.Date == comment.Date)
					{
						deleteIndex = i;
					}
				}
			}
			Comments.RemoveAt(deleteIndex);
			// Removing the last comment clears IsCommented, which takes the triangle off the cell.
			if (Comments.Count == 0)
			{
				IsCommented = false;
			}
		}

		private void OnEditComment(Object obj)
		{
			var comment = obj as VariableComment;
			// Until the next post, the panel works in edit mode: its text is loaded with the
			// comment and its button reads "Save".
			IsEditMode = true;
			EditedComment = comment;
			commentsPanel.CommentText = comment.Comment;
			commentsPanel.ButtonText = "Save";
			// Finds the panel's text box by the name "messageTxt" and puts the caret after the
			// loaded text.
			var textBoxToFocus = commentsPanel.FindName("messageTxt") as TextBox;
			textBoxToFocus.Focus();
			textBoxToFocus.CaretIndex = textBoxToFocus.Text.Length;
		}

		private bool IsMyUser(object comment)
		{
			if (comment == null)
			{
				return false;
			}
			if ((comment as VariableComment).Username == Environment.UserName)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		void CommentsPopup_Closed(object sender, EventArgs e)
		{
			IsCommentsVisible = false;
		}

		void CommentsPopup_Opened(object sender, EventArgs e)
		{
			// Focus goes first to the named message box, then keyboard focus moves to the panel
			// itself.
			var focusTextbox = commentsPanel.FindName("messageTxt") as TextBox;
			focusTextbox.Focus();

			Keyboard.Focus(commentsPanel);
		}

		public void InitializeColorsPopup(PlacementMode placementMode)
		{
			if (ColorsPopup == null)
			{
				ColorsPopup = new Popup();
				colorsPanel = new ColorsPanel();

				// Both commands go through OnSelectColor, which reads the parameter as a color
				// string such as "Red" or "#FFFF0000".
				colorsPanel.SelectColorCommand = new Command(new Action<object>(OnSelectColor), x => true);
				colorsPanel.ClearColorCommand = new Command(new Action<Object>(OnSelectColor), x => true);
				ColorsPopup.StaysOpen = false;
				ColorsPopup.Child = colorsPanel;

				// The placement is set only when the popup is first built; later calls with
				// another mode change nothing.
				ColorsPopup.Placement = placementMode;

				this.AddVisualChild(ColorsPopup);
			}
		}

		/// <summary>
		/// Stores the color, then recolors directly, since the Color property has no change
		/// callback.
		/// </summary>
		public void ApplyColor(Color color)
		{
			Color = color;
			ColorCell(this);
		}

		private void OnSelectColor(object obj)
		{
			var color = (Color)ColorConverter.ConvertFromString(obj.ToString());
			ApplyColor(color);
			ColorsPopup.IsOpen = false;
		}

		public void OnCloseCommentsPopup(object obj)
		{
			IsCommentsVisible = false;
			CommentsPopup.IsOpen = false;
		}

		private void commentIcon_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			InitializeCommentsPopup();
			// Each click toggles between open and closed, while the hover handler only opens.
			if (!IsCommentsVisible)
			{
				IsCommentsVisible = true;
			}
			else
			{
				IsCommentsVisible = false;
			}
			CommentsPopup.IsOpen = IsCommentsVisible;
		}

		public void OnPostComment(object obj)
		{
			// The new comment is stamped with the current user and DateTime.Now; in edit mode only
			// its text is used, and the stored comment keeps its author and date.
			var comment = new VariableComment(Environment.UserName, obj.ToString(), DateTime.Now);
			if (!IsEditMode)
			{
				Comments.Add(comment);
			}
			else
			{
				// Every stored comment equal to EditedComment in username, text and date gets the
				// new text.
				foreach (var c in Comments)
				{
					if (c.Username == EditedComment.Username && c.Comment == EditedComment.Comment)
					{
						if (c.Date == EditedComment.Date)
						{
							//finding comment to edit (username, date, text all must match)
							c.Comment = comment.Comment;
							IsEditMode = false;
						}
					}
				}
			}
			// The panel is reset to its reply state after both adding and editing.
			commentsPanel.CommentText = string.Empty;
			commentsPanel.PlaceholderText = "Reply";
			commentsPanel.ButtonText = "Add Comment";
			IsCommented = true;


			// The callback gets this cell, ParentVariable and the owning grid's dataset variables;
			// it is skipped when no owning DataGrid is found.
			if (PostedComment != null && Owner != null)
			{
				PostedComment(this, ParentVariable, Owner.Dataset.Variables);
			}
		}

		public void ApplySearchPreview(SearchInfo Info)
		{
			// Three outcomes: the cell is the current find result, so it is highlighted
			// YellowGreen; its text contains the query, so it is highlighted Yellow; otherwise the
			// highlight is cleared and the plain text block is put back.
			if (!String.IsNullOrEmpty(Info.Text))
			{
				if (Info.FoundObject != null && Info.FoundObject.Equals(this.CellInfo))
				{
					UpdateHighlight(Info);
					return;
				}

				// Searches the text that is shown; for example "Apple" with query "pp" and an
				// ignore-case comparison gives 1, so the cell is highlighted.
				var result = (TextChild == _default ? TextChild.Text : _highlight.HText).IndexOf(Info.Text, Info.Comparison);

				if (result != -1)
				{
					UpdateHighlight(Info);
					return;
				}
				if (_highlight != null)
				{
					_highlight.HighlightedText = "";
					_highlight.Refresh();
				}
			}
			else
			{
				if (_highlight != null)
				{
					_highlight.HighlightedText = "";
					_highlight.Refresh();
				}
			}

			// Swaps the plain text block back in, keeping the comment triangle at index 1 if it is
			// there.
			if (TextChild != _default)
			{
				//Restore initial component if a highlight is found
				Grid gridChild = (Grid)Child;

				Path shape = null;
				// Two children means the comment triangle follows the text element.
				if (gridChild.Children.Count == 2)
				{
					shape = (Path)gridChild.Children[1];
				}

				gridChild.Children.Clear();

				TextChild = _default;
				gridChild.Children.Add(TextChild);
				if (shape != null)
				{
					gridChild.Children.Add(shape);
				}

				Child = gridChild;
			}
		}

		private void UpdateHighlight(SearchInfo Info)
		{
			if (_highlight == null)
			{
				_highlight = new HighlightingTextBlock()
				{
					VerticalAlignment = VerticalAlignment.Center,
					Padding = new Thickness(3)
				};
				// With AutoRefresh off, the caller refreshes explicitly when NeedsRefresh is set
				// after the properties change.
				_highlight.AutoRefresh = false;
			}

			_highlight.HighlightedText = Info.Text;
			_highlight.StringComparison = Info.Comparison;
			_highlight.HText = _default.Text;

			// YellowGreen marks the current find result and Yellow marks every other match.
			if (Info.FoundObject != null && Info.FoundObject.Equals(this.CellInfo))
			{
				_highlight.HighlightBrush = Brushes.YellowGreen;
			}
			else
			{
				_highlight.HighlightBrush = Brushes.Yellow;
			}

			if (_highlight.NeedsRefresh)
			{
				_highlight.Refresh();
			}

			// Puts the highlight block at index 0 and the triangle back after it, the same layout
			// used when restoring.
			if (TextChild != _highlight)
			{
				//switch in highlight element
				Grid gridChild = (Grid)Child;
				Path shape = null;
				if (gridChild.Children.Count == 2)
				{
					shape = (Path)gridChild.Children[1];
				}

				gridChild.Children.Clear();
				TextChild = _highlight;
				gridChild.Children.Add(_highlight);

				if (shape != null)
				{
					gridChild.Children.Add(shape);
				}

				Child = gridChild;
			}
		}

		private static void ContentsChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			Cell cell = (Cell)sender;
			String text = "";

			// Null contents leave the previous text showing.
			if (cell.Contents == null)
			{
				return;
			}

			if (cell.Contents is double)
			{
				double d = (double)cell.Contents;
				// Negative infinity shows as blank; other doubles use ToString in the current
				// culture, so 3.5 shows as "3.5" or "3,5".
				if (Double.IsNegativeInfinity(d))
				{
					text = String.Empty;
				}
				else
				{
					text = d.ToString();
				}
			}
			else
			{
				// Trailing whitespace is trimmed, so "abc   " shows as "abc".
				text = cell.Contents.ToString().TrimEnd();
			}

			cell._default.Text = text;

			// While the highlight block is shown, its text is kept in step with the new value.
			if (cell.TextChild == cell._highlight)
			{
				cell._highlight.HText = text;
				if (cell._highlight.NeedsRefresh)
				{
					cell._highlight.Refresh();
				}
			}
		}

		private static void CellPropertyChanged(object Sender, DependencyPropertyChangedEventArgs args)
		{
			ColorCell((Cell)Sender);
		}

		public static Cell AtMousePointer()
		{
			// Starts at the element under the mouse and walks up to the nearest Cell; returns null
			// when the mouse is over nothing or outside any cell.
			DependencyObject obj = Mouse.DirectlyOver as DependencyObject;

			if (obj == null)
			{
				return null;
			}

			Cell cell = (obj as Cell) ?? obj.FindParent<Cell>();
			if (cell == null)
			{
				return null;
			}
			return cell;
		}


		/// <summary>
		/// Rules: unselected with a color uses that color; unselected with Transparent is white;
		/// selected with Transparent uses SelectedBackColor; selected with a listed palette color
		/// uses a darker shade, for example Red becomes (233,0,0); selected with any other color
		/// keeps its current background.
		/// </summary>
		public static void ColorCell(Cell cell)
		{
			if (!cell.IsSelected && cell.Color != Brushes.Transparent.Color)
			{
				cell.Background = new SolidColorBrush(cell.Color);
			}
			if (!cell.IsSelected && cell.Color == Brushes.Transparent.Color)
			{
				cell.Background = Brushes.White;
				return;
			}
			if (cell.IsSelected && cell.Color == Brushes.Transparent.Color)
			{
				cell.Background = new SolidColorBrush(SelectedBackColor);
				return;
			}
			if (cell.IsSelected && cell.Color != Brushes.Transparent.Color)
			{

				if (cell.Color == Brushes.Red.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(233, 0, 0));
					return;
				}
				if (cell.Color == Brushes.Brown.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(131, 33, 33));
					return;
				}
				if (cell.Color == Brushes.Orange.Color)
				{
					cell.Background = new SolidColorBrush(Brushes.DarkOrange.Color);
					return;
				}
				if (cell.Color == Brushes.Yellow.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(230, 230, 0));
					return;
				}
				if (cell.Color == Brushes.LightGreen.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(80, 228, 80));
					return;
				}
				if (cell.Color == Brushes.LightSeaGreen.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(26, 145, 138));
					return;
				}
				if (cell.Color == Brushes.LightSkyBlue.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(96, 191, 249));
					return;
				}
				if (cell.Color == Brushes.LightSteelBlue.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(154, 180, 214));
					return;
				}
				if (cell.Color == Brushes.MediumPurple.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(115, 70, 208));
					return;
				}
				if (cell.Color == Brushes.PaleVioletRed.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(213, 85, 126));
					return;
				}
				if (cell.Color == Brushes.LightPink.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(255, 147, 163));
					return;
				}
				if (cell.Color == Brushes.LightGray.Color)
				{
					cell.Background = new SolidColorBrush(Color.FromRgb(191, 191, 191));
					return;
				}
			}
		}

		/// <summary>
		/// Finds which of the column panel's children holds this cell, then turns that container
		/// position into an item index through the panel's ItemContainerGenerator; returns -1 when
		/// the cell is not in the column.
		/// </summary>
		public int GetIndex(Column Column)
		{
			int i = -1;
			for (int p = 0; p < Column.ItemsPanel.Children.Count; p++)
			{
				var element = Column.ItemsPanel.Children[p];
				Cell value = ((ContentPresenter)element).FindChild<Cell>();

				if (value == this)
				{
					i = p;
					break;
				}
			}

			if (i == -1)
			{
				return -1;
			}

			// GeneratorPosition(i, 0) refers to the i-th realized container; the item index
			// returned can differ from i when only some containers are realized.
			return Column.ItemsPanel.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
		}
	}
}
