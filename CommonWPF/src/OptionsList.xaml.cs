/*
 * Shows a list of items and filters it as the user types. Items is the source collection. Setting
 * it moves the CollectionChanged subscription to the new collection, and both that path and each
 * search-box edit call UpdateView. UpdateView rebuilds VisibleItems from Items, keeping only
 * ListOptionItem entries whose SearchID or AltSearchID contains the search text, ignoring case.
 * IsSearchBoxVisible is recomputed on each update from the item count. Enter in the search box
 * clicks the first visible entry. MinWidth only ever grows.
 */
using CommonWPF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace CommonWPF.Views
{
    /// <summary>
    /// Interaction logic for OptionsList.xaml
    /// </summary>
    public partial class OptionsList : UserControl
    {
        /// <summary>
        /// Each new Items value moves the CollectionChanged handler from the old collection to the
        /// new one and refreshes VisibleItems at once.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<object>), typeof(OptionsList), new PropertyMetadata(null, ItemsPropertyChanged));
        /// <summary>
        /// Once created, UpdateView keeps the same VisibleItems instance and clears and refills it,
        /// so anything bound to it sees the changes. It is set to null only when Items is null.
        /// </summary>
        public static readonly DependencyProperty VisibleItemsProperty = DependencyProperty.Register("VisibleItems", typeof(ObservableCollection<object>), typeof(OptionsList), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemsTemplateProperty = DependencyProperty.Register("ItemsTemplate", typeof(DataTemplate), typeof(OptionsList), new PropertyMetadata(null));

        /// <summary>
        /// With the default of 8, a list of 8 items sets IsSearchBoxVisible to true and a list of 7
        /// leaves it false.
        /// </summary>
        public static readonly DependencyProperty SearchBoxVisibilityThresholdProperty = DependencyProperty.Register("SearchBoxVisibilityThreshold", typeof(int), typeof(OptionsList), new PropertyMetadata(8));
        public static readonly DependencyProperty IsSearchBoxVisibleProperty = DependencyProperty.Register("IsSearchBoxVisible", typeof(bool), typeof(OptionsList), new PropertyMetadata(false));
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(OptionsList), new PropertyMetadata(null));
        
        public ObservableCollection<object> Items
        {
            get { return (ObservableCollection<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public ObservableCollection<object> VisibleItems
        {
            get { return (ObservableCollection<object>)GetValue(VisibleItemsProperty); }
            set { SetValue(VisibleItemsProperty, value); }
        }

        public DataTemplate ItemsTemplate
        {
            get { return (DataTemplate)GetValue(ItemsTemplateProperty); }
            set { SetValue(ItemsTemplateProperty, value); }
        }

        public int SearchBoxVisibilityThreshold
        {
            get { return (int)GetValue(SearchBoxVisibilityThresholdProperty); }
            set { SetValue(SearchBoxVisibilityThresholdProperty, value); }
        }

        public bool IsSearchBoxVisible
        {
            get { return (bool)GetValue(IsSearchBoxVisibleProperty); }
            set { SetValue(IsSearchBoxVisibleProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public List<Popup> SubLists { get; private set; }

        public OptionsList()
        {
            InitializeComponent();

            SearchBox.IsVisibleChanged += SearchBox_IsVisibleChanged;
            SearchBox.TextChanged += SearchBox_TextChanged;
            SearchBox.KeyDown += SearchBox_KeyDown;

            SizeChanged += OptionsList_SizeChanged;

            SubLists = new List<Popup>();
        }

        /// <summary>
        /// MinWidth follows the widest size seen so far, so the control cannot lay out narrower
        /// again. For example, widths of 120, then 180, then 150 leave MinWidth at 180.
        /// </summary>
        private void OptionsList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(e.NewSize.Width > MinWidth)
            {
                MinWidth = e.NewSize.Width;
            }
        }

        protected void UpdateView()
        {
            if(Items == null)
            {
                VisibleItems = null;

                return;
            }

            // This is recomputed on every update, so adding or removing items can switch the flag
            // either way.
            IsSearchBoxVisible = Items.Count >= SearchBoxVisibilityThreshold;

            // The collection is created lazily on the first update with non-null Items.
            if (VisibleItems == null)
            {
                VisibleItems = new ObservableCollection<object>();
            }

            // Blank or whitespace-only text shows every item, including items that are not
            // ListOptionItem.
            if (String.IsNullOrWhiteSpace(SearchBox.Text))
            {
                VisibleItems.Clear();

                foreach (object Item in Items)
                {
                    VisibleItems.Add(Item);
                }

                return;
            }

            // While a filter is active, entries that are not ListOptionItem are always dropped.
            // Matches are gathered before VisibleItems is cleared.
            List<ListOptionItem> FilteredItems = new List<ListOptionItem>();

            for (int i = 0; i < Items.Count; i++)
            {
                ListOptionItem I = Items[i] as ListOptionItem;

                if (I != null)
                {
                    // Either ID may match. For example, the filter "doc" keeps an item whose
                    // SearchID is "Open" and whose AltSearchID is "Document".
                    if (PassesFilter(I.SearchID, SearchBox.Text) || PassesFilter(I.AltSearchID, SearchBox.Text))
                    {
                        FilteredItems.Add(I);
                    }
                }
            }

            VisibleItems.Clear();

            foreach (ListOptionItem Item in FilteredItems)
            {
                VisibleItems.Add(Item);
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test done by lowering both strings. A null or
        /// empty Text never passes. UpdateView only calls this when Filter has non-whitespace
        /// content.
        /// </summary>
        protected bool PassesFilter(string Text, string Filter)
        {
            if(String.IsNullOrEmpty(Text))
            {
                return false;
            }

            Filter = Filter.ToLower();
            Text = Text.ToLower();

            return Text.Contains(Filter);
        }

        private void SearchBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SearchBox.IsVisible)
            {
                // The box is made focusable first, because Keyboard.Focus does not move focus to
                // an element that is not focusable.
                SearchBox.Focusable = true;

                Keyboard.Focus(SearchBox);
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// Enter clicks the first visible entry by raising ButtonBase.ClickEvent on its ListOption.
        /// Nothing happens while no entries are visible, or when the first one holds no ListOption
        /// (a list of check boxes).
        /// </summary>
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // This guard runs for every key, not only for Enter.
            if(VisibleItems == null || VisibleItems.Count == 0)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                ListOption LO = IC.ItemContainerGenerator.ContainerFromItem(VisibleItems[0]).FindChild<ListOption>();
                
                LO?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private static void ItemsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static, so the instance comes from the dependency object.
            OptionsList OL = (OptionsList)obj;

            ObservableCollection<object> OldCollection = args.OldValue as ObservableCollection<object>;

            // The old collection is unsubscribed first, so edits to a replaced collection no
            // longer refresh this control.
            if(OldCollection != null)
            {
                OldCollection.CollectionChanged -= OL.Items_CollectionChanged;
            }

            if(OL.Items != null)
            {
                OL.Items.CollectionChanged += OL.Items_CollectionChanged;
            }
            
            // This runs even when the new value is null, which sets VisibleItems to null.
            OL.UpdateView();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move is not in this list, so reordering Items does not reorder VisibleItems until
            // the next refresh.
            if(e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateView();
            }
        }
    }
}
