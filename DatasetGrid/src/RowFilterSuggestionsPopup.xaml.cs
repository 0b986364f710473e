/*
 * Shows a popup listing those distinct values of a column, or their formatted forms, that match
 * the text typed into an attached FilterRowBox, and writes a picked value back into that box.
 * Setting RowBox moves the text, focus, double-click and key handlers from the old box to the new
 * one, clears the cached distinct sets, and closes the popup when set to null. Update captures the
 * box, its text and the caches on the UI thread, filters on a background task, and posts the
 * result back through the Dispatcher. A mouse press inside the popup marks the text box's next
 * focus loss as expected, so clicking a suggestion does not detach the box first.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using CommonWPF.Extensions;
using CommonWPF.Views;

using DataModel.Data.DataFiles.Variables;
using System.Collections.Generic;
using DataModel.Data.DataFiles;

namespace DatasetGrid
{
    public partial class RowFilterSuggestionsPopup
    {
        public static readonly DependencyProperty SuggestionsProperty = DependencyProperty.Register("Suggestions", typeof(IEnumerable<object>), typeof(RowFilterSuggestionsPopup));

        public IEnumerable<object> Suggestions
        {
            get { return (IEnumerable<object>)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        private FilterRowBox _rowBox;

        public FilterRowBox RowBox
        {
            get { return _rowBox; }
            set
            {
                // The caches describe the previous box's column, so they are cleared on every
                // assignment, even when the same box is set again.
                _distinctVals = null;
                _distinctFormattedVals = null;

                if (_rowBox != null)
                {
                    _rowBox.TextBox.TextChanged -= RowBoxTextChanged;
                    _rowBox.TextBox.LostKeyboardFocus -= RowBoxLostKeyboardFocus;
                    _rowBox.TextBox.MouseDoubleClick -= TextBox_MouseDoubleClick;
                    _rowBox.TextBox.KeyDown -= TextBox_KeyDown;
                }
                _rowBox = value;
                if (_rowBox != null)
                {
                    _rowBox.TextBox.TextChanged += RowBoxTextChanged;
                    _rowBox.TextBox.LostKeyboardFocus += RowBoxLostKeyboardFocus;
                    _rowBox.TextBox.MouseDoubleClick += TextBox_MouseDoubleClick;
                    _rowBox.TextBox.KeyDown += TextBox_KeyDown;
                }
                else
                    IsOpen = false;
            }
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return closes the popup without detaching the box, so the next text change can
            // reopen it.
            if (e.Key == Key.Return)
                IsOpen = false;
        }

        /// <summary>
        /// Built lazily on the background task and stored back only on the UI thread; null means
        /// not yet built for the current box.
        /// </summary>
        HashSet<object> _distinctVals = null, _distinctFormattedVals = null;

        public RowFilterSuggestionsPopup()
        {
            InitializeComponent();
            PreviewMouseDown += RowFilterSuggestionsPopup_PreviewMouseDown;
        }

        void RowFilterSuggestionsPopup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isBeingClicked = true;
        }

        void RowBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Emptying the text closes the popup instead of listing everything; a double-click
            // calls Update directly, which with empty text lists all distinct values.
            if (RowBox.TextBox.Text.Length > 0)
                Update();
            else
                IsOpen = false;
        }

        void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Update();
        }

        bool _isBeingClicked = false;
        void RowBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The flag is consumed by the first focus loss after a press in the popup, so a later
            // focus loss detaches the box as usual.
            if (this._isBeingClicked)
            {
                _isBeingClicked = false;
                return;
            }
            // Detaching unhooks every handler and closes the popup through the RowBox setter.
            RowBox = null;
        }

        public void Update()
        {
            bool formatted = RowBox.Column.Variable.DataFormat != null;
            // Formatted values are materialised here on the UI thread with ToArray, whereas raw
            // Values is handed to the task as it stands.
            IEnumerable<object> values = formatted ? (IEnumerable<object>)RowBox.Column.Variable.Values.Select(v => RowBox.Column.Variable.DataFormat.GetValue(v.Content)).ToArray() : RowBox.Column.Variable.Values;

            string text = RowBox.TextBox.Text;
            FilterRowBox box = RowBox;
            // Copies are captured so the task reads no fields or dependency properties, since
            // those belong to the UI thread.
            HashSet<object> cachedFormatted = _distinctFormattedVals, cachedVals = _distinctVals;
            Task.Factory.StartNew(() =>
            {
                ObservableCollection<object> suggestions;
                HashSet<object> distinctToUse;
                if (formatted)
                {
                    if (cachedFormatted == null)
                        cachedFormatted = new HashSet<object>(values.Distinct());
                    distinctToUse = cachedFormatted;
                }
                else
                {
                    if (cachedVals == null)
                        cachedVals = new HashSet<object>(values.Distinct());
                    distinctToUse = cachedVals;
                }

                if (text.Length == 0)
                    suggestions = new ObservableCollection<object>(distinctToUse);
                else
                    suggestions = new ObservableCollection<object>(distinctToUse.Where(o => !Variable.ApplyContentsFilter(text, o.ToString())));

                Dispatcher.Invoke(() =>
                {
                    // A pass started before the row box was detached or swapped is dropped.
                    if (RowBox != box)
                        return;
                    if (formatted)
                        _distinctFormattedVals = distinctToUse;
                    else
                        _distinctVals = distinctToUse;
                    Suggestions = suggestions;
                    if (suggestions.Count == 0)
                        IsOpen = false;
                    else
                    {
                        // Placement and MinWidth are set only when opening, so an already open
                        // popup keeps its position and width while its suggestions refresh.
                        if (!IsOpen)
                        {
                            MinWidth = RowBox.ActualWidth;
                            Placement = PlacementMode.Bottom;
                            PlacementTarget = RowBox;
                            IsOpen = true;
                        }
                    }
                });
            });
        }

        void ListOption_Click(object sender, RoutedEventArgs e)
        {
            // The TextBox is taken before RowBox is cleared; clearing removes the TextChanged
            // handler, so setting Text afterwards does not run Update and reopen the popup.
            TextBox tb = RowBox.TextBox;
            RowBox = null;
            tb.Text = ((DependencyObject)sender).FindChild<TextBlock>().Text;
        }
    }
}
