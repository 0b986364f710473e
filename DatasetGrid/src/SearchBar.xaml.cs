/*
 * Shows a search box whose text is kept in a SearchInfo instance, and raises find-next and
 * find-previous events for the grid to act on. Each key press copies SearchInfo.Text into
 * FilterText. The change callback for FilterText then writes the value back to SearchInfo.Text
 * through the Dispatcher at Input priority. Pressing Return acts like the find-next button.
 * Closing the bar or running ClearCommand empties SearchInfo.Text, which also resets
 * SearchInfo.FoundObject.
 */
using CommonWPF.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace DatasetGrid
{
    /// <summary>
    /// Interaction logic for SearchBar.xaml
    /// </summary>
    public partial class SearchBar : UserControl
    {
        public static readonly DependencyProperty ClearCommandProperty =
			DependencyProperty.Register(nameof(ClearCommand), typeof(DelegateCommand<string>), typeof(SearchBar));

		public static readonly DependencyProperty FilterTextProperty =
			DependencyProperty.Register(nameof(FilterText), typeof(string), typeof(SearchBar), new PropertyMetadata(null, FilterTextPropertyChanged));

		public static readonly DependencyProperty SearchAllProperty =
			DependencyProperty.Register(nameof(SearchAll), typeof(bool), typeof(SearchBar), new PropertyMetadata(false));


        /// <summary>
        /// When raised from the Return key, the sender is this SearchBar and the event args are
        /// null.
        /// </summary>
        public event RoutedEventHandler FindNextClicked;
        public event RoutedEventHandler FindPreviousClick;

        public DelegateCommand<string> ClearCommand
        {
            get => (DelegateCommand<string>)GetValue(ClearCommandProperty);
            set => SetValue(ClearCommandProperty, value);
        }

        public SearchInfo SearchInfo { get; set; }

        public string FilterText
        {
            get => (string)GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        public bool SearchAll
        {
            get => (bool)GetValue(SearchAllProperty);
            set => SetValue(SearchAllProperty, value);
        }

        public SearchBar()
        {
            SearchInfo = new SearchInfo();
            InitializeComponent();
			// The command ignores its string parameter.
			ClearCommand = new DelegateCommand<string>(obj =>
			{
				if (SearchInfo != null)
					SearchInfo.Text = string.Empty;
			});

			SearchTextBox.KeyDown += SearchTextBox_KeyDown;

			// With the default SearchInfo this sets FilterText to "". The callback queues "" for
			// SearchInfo.Text and then resets FilterText to null, which queues null, so
			// SearchInfo.Text ends up null.
			if (SearchInfo != null)
				FilterText = SearchInfo.Text;
			SearchAll = false;
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FindNextButtonClick(this, null);
            }
            FilterText = SearchInfo.Text;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            SearchInfo.Text = string.Empty;
            this.Visibility = Visibility.Collapsed;
        }

        private void FindNextButtonClick(object sender, RoutedEventArgs e)
        {
            if (FindNextClicked != null)
            {
                FindNextClicked(sender, e);
            }
        }

        private void FindPreviousButtonClick(object sender, RoutedEventArgs e)
        {
            if (FindPreviousClick != null)
            {
                FindPreviousClick(sender, e);
            }
        }

        private static void FilterTextPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            var sb = (SearchBar)Sender;

            // The write-back to SearchInfo is queued on the Dispatcher at Input priority rather
            // than applied within this callback.
            sb.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                new Action(() =>
					sb.SearchInfo.Text = (string)Args.NewValue));

            // An empty string is normalised to null; the nested callback sees null rather than "",
            // so this branch does not repeat.
            if ((string)Args.NewValue == string.Empty)
            {
                sb.FilterText = null;
            }
        }
    }
}
