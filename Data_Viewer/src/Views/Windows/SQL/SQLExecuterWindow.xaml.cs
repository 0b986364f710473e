/*
 * Turns the SQL window's tree, tab, text box and list events into property sets and calls on the
 * SQLExecuterVM it shares through MainWindowVM.Instance, which is also its DataContext. Many
 * selection changes go through Dispatcher.BeginInvoke so they run after the current collection
 * change or click has been processed. The log list handler is hooked when the list loads and
 * unhooked when the window closes; it follows the newest entry and shows the Log tab on errors.
 * After the first render, a background task waits for TextEditor controls to appear and loads the
 * embedded SQL highlighting into each one. The rename text boxes share oldText, which is captured
 * when a box appears and restored on Escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using CommonWPF.Views.Windows;
using Data_Viewer.Models;
using Data_Viewer.Models.Event;
using Data_Viewer.ViewModels;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;


namespace Data_Viewer.Views.Windows.SQL
{
    /// <summary>
    /// Interaction logic for SQLExecuterWindow.xaml
    /// </summary>
    public partial class SQLExecuterWindow : ChromeWindow
    {
        /// <summary>
        /// Taken from MainWindowVM.Instance rather than created here, so every SQLExecuterWindow
        /// and the main view model act on the same tabs, selections and log.
        /// </summary>
        public SQLExecuterVM sevm;
        /// <summary>
        /// Text of the rename box that was shown most recently; the query and folder rename boxes
        /// share it, and their Escape handlers restore it.
        /// </summary>
        private string oldText;

        public SQLExecuterWindow()
        {
            InitializeComponent();

            sevm = MainWindowVM.Instance.SQLExecuterVM;
            

            DataContext = sevm;

            // The window detaches its own handler because the log collection holds a reference to
            // it, so a closed window would otherwise keep receiving collection changes.
            Closed += (o, e) =>
            {
                INotifyCollectionChanged logSource = logListView.ItemsSource as INotifyCollectionChanged;
                if (logSource != null)
                    logSource.CollectionChanged -= List1CollectionChanged;
            };

            

            ICollectionView ivX = CollectionViewSource.GetDefaultView(tabControl.Items);

            // Any change to the output tabs (add or remove) selects the last tab; the index is
            // computed now but applied later through the dispatcher.
            ivX.CollectionChanged += (o, e) =>
            {
                if (tabControl.Items.Count > 0)
                {
                    int lastTabIndex = tabControl.Items.Count - 1;
                    Dispatcher.BeginInvoke(new Action(() => tabControl.SelectedIndex = lastTabIndex));
                }
            };

            ICollectionView ivY = CollectionViewSource.GetDefaultView(tabQueryControl.Items);

            ivY.CollectionChanged += (o, e) =>
            {
                if (tabQueryControl.Items.Count > 0)
                {
                    // Only changes without removed items (adds and resets) select the last query
                    // tab; removals leave the selection to button_close_Click.
                    if (e.OldItems == null)
                    {
                        int lastTabIndex = tabQueryControl.Items.Count - 1;
                        Dispatcher.BeginInvoke(new Action(() => tabQueryControl.SelectedIndex = lastTabIndex));
                    }
                }
            };
        }


        /// <summary>
        /// A right-click selects the tree item under the pointer, so commands bound to the
        /// selection act on the clicked item; marking the event handled stops further routing.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                item.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the current SelectedItem before selecting the clicked item, so it relies on the
        /// first click of the double-click having selected it; folders are ignored.
        /// </summary>
        private void TreeViewItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                if (queriesTreeView.SelectedItem is QueryFolder)
                {
                    return;
                }
                else if (queriesTreeView.SelectedItem is Query)
                {

                    item.IsSelected = true;
                    e.Handled = true;

                    Query query = (Query)queriesTreeView.SelectedItem;
                    // Rejoining ReadAllLines with CRLF gives the text uniform line endings and
                    // drops any trailing newline; the file is read even when its tab is already
                    // open.
                    string text = string.Join("\r\n", File.ReadAllLines(query.Path));


                    // A tab matches on the file name with ".sql" removed, for example "Report.sql"
                    // matches header "Report"; Replace drops every occurrence of ".sql", not only
                    // the extension.
                    SQLExecuterVM.QueryTab tab = sevm.QueryTabs.FirstOrDefault(q => q.Header == query.Name.Replace(".sql", ""));

                    if (tab != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() => tabQueryControl.SelectedIndex = tabQueryControl.Items.IndexOf(tab)));
                    }
                    else
                    {
                        sevm.OpenQuery(query.Name, text, query.Path);
                    }
                }
            }
        }


        /// <summary>
        /// Walks up from source, using the visual parent for Visual and Visual3D nodes and the
        /// logical parent when there is none, which covers content elements such as Run inside a
        /// TextBlock. Returns source itself if it is already a T, and null when the root is reached
        /// without a match.
        /// </summary>
        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            DependencyObject returnVal = source;

            while (returnVal != null && !(returnVal is T))
            {
                DependencyObject tempReturnVal = null;
                if (returnVal is Visual || returnVal is Visual3D)
                {
                    tempReturnVal = VisualTreeHelper.GetParent(returnVal);
                }
                if (tempReturnVal == null)
                {
                    returnVal = LogicalTreeHelper.GetParent(returnVal);
                }
                else returnVal = tempReturnVal;
            }

            return returnVal as T;
        }


        /// <summary>
        /// Only a TreeTable updates SelectedTable; selecting a column or clearing the selection
        /// leaves the previous table in place.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (myTreeView.SelectedItem is SQLTableTreeViewVM.TreeColumn)
            {
                return;
            }
            else if (myTreeView.SelectedItem is SQLTableTreeViewVM.TreeTable)
            {
                SQLTableTreeViewVM.TreeTable table = (SQLTableTreeViewVM.TreeTable)myTreeView.SelectedItem;
                sevm.SelectedTable = table;
            }
        }


        private void QueriesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Folders and queries go to separate view-model properties, so choosing one does not
            // clear the other.
            if(queriesTreeView.SelectedItem is QueryFolder)
            {
                QueryFolder folder = (QueryFolder)queriesTreeView.SelectedItem;
                sevm.SelectedQueryFolder = folder;
            }
            else if(queriesTreeView.SelectedItem is Query)
            {
                Query query = (Query)queriesTreeView.SelectedItem;
                sevm.SelectedQuery = query;
            }
            
        }

        private void MyTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled before the type check, so double-clicks on columns are handled here
            // too.
            e.Handled = true;
            if (myTreeView.SelectedItem is SQLTableTreeViewVM.TreeColumn)
            {
                return;
            }
            else if (myTreeView.SelectedItem is SQLTableTreeViewVM.TreeTable)
            {
                SQLTableTreeViewVM.TreeTable table = (SQLTableTreeViewVM.TreeTable)myTreeView.SelectedItem;
                sevm.SelectedTable = table;
                sevm.QueryTable("View");
            }
        }


        /// <summary>
        /// Selecting the last item and scrolling it into view keeps the newest log entry visible
        /// after each change.
        /// </summary>
        public void List1CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (logListView.Items.Count == 0)
                return;

            logListView.SelectedIndex = logListView.Items.Count - 1;
            logListView.ScrollIntoView(logListView.SelectedItem);

            // The cast assumes every item in the bound log collection is a LogMessage.
            LogMessage logmessage = (LogMessage)logListView.Items[logListView.SelectedIndex];
            
            if (logmessage.Type == LogMessage.MessageType.ERROR)
            {
                // SingleOrDefault gives null when no TabItem is named "Log", in which case nothing
                // becomes selected, and throws if more than one has that name.
                Dispatcher.BeginInvoke(new Action(() => querieslogtabcontrol.SelectedItem = querieslogtabcontrol.Items.OfType<TabItem>().SingleOrDefault(n => n.Name == "Log")));
            }
        }

        /// <summary>
        /// Removing before adding means the handler is attached only once even though Loaded can
        /// fire each time the list re-enters the visual tree.
        /// </summary>
        private void LogListView_Loaded(object sender, RoutedEventArgs e)
        {
            ((INotifyCollectionChanged)logListView.ItemsSource).CollectionChanged -= List1CollectionChanged;
            ((INotifyCollectionChanged)logListView.ItemsSource).CollectionChanged += List1CollectionChanged;
        }


        /// <summary>
        /// Depth-first search that tests each child before its own descendants and searches earlier
        /// siblings' subtrees first; returns null when nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


        /// <summary>
        /// Focus and select-all are posted so they run after the box has finished becoming visible;
        /// the text captured then is what Escape restores.
        /// </summary>
        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.IsVisible)
            {
                tb.Dispatcher.BeginInvoke(new Action(delegate
                {
                    tb.Focus();
                    tb.SelectAll();
                    oldText = tb.Text;
                }));

            }
        }


        private void QueryTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Commits a rename by ensuring the ".sql" suffix, so "Report" becomes "Report.sql";
            // the check is case-sensitive.
            if (!tb.Text.EndsWith(".sql"))
                tb.Text = tb.Text + ".sql";
            
            sevm.SelectedQuery.IsInEditMode = false;
        }

        private void QueryFolderTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            
            // Folder names get no suffix; losing focus just leaves edit mode.
            sevm.SelectedQueryFolder.IsInEditMode = false;
        }





        private void QueryTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Enter commits like losing focus; Escape restores the text captured when the box
            // appeared. Other keys pass through unchanged.
            if (e.Key == Key.Enter)
            {
                if (!tb.Text.EndsWith(".sql"))
                    tb.Text = tb.Text + ".sql";

                sevm.SelectedQuery.IsInEditMode = false;
            }
            if (e.Key == Key.Escape)
            {
                tb.Text = oldText;
                sevm.SelectedQuery.IsInEditMode = false;
            }
        }


        private void QueryFolderTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (e.Key == Key.Enter)
            {

                sevm.SelectedQueryFolder.IsInEditMode = false;
            }
            if (e.Key == Key.Escape)
            {
                tb.Text = oldText;
                sevm.SelectedQueryFolder.IsInEditMode = false;
            }
        }


        private void TabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A candidate path named Query.sql under LocalPath goes to GenerateFileName, and the
            // name it returns is given to AddTab for the new tab.
            string fileName = GenerateFileName.NextAvailableFilename(
                System.IO.Path.Combine(sevm.LocalPath, "Query.sql"));
            sevm.AddTab(fileName);
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // The click source lies inside both the tab item and its TabControl, and the control's
            // name decides which collection the tab is removed from.
            TabControl tabControl = VisualUpwardSearch<TabControl>(e.OriginalSource as DependencyObject);
            TabItem tabItem = VisualUpwardSearch<TabItem>(e.OriginalSource as DependencyObject);

            if (tabControl.Name == "tabQueryControl")
            {
                string SelectedTabHeader = ((SQLExecuterVM.QueryTab)tabItem.Header).Header;
                SQLExecuterVM.QueryTab selectedQueryTab = sevm.QueryTabs.Where(q => q.Header == SelectedTabHeader).FirstOrDefault();
                SQLExecuterVM.QueryTab oldTabSelectionName = (SQLExecuterVM.QueryTab)tabControl.SelectedItem;

                if (tabQueryControl.Items.Count > 0)
                {
                    int lastTabIndex = tabQueryControl.Items.Count - 1;
                    int firstTabIndex = 0;
                    int indexOfOldItem = sevm.QueryTabs.IndexOf(selectedQueryTab);
                    int indexOfNewItem = sevm.QueryTabs.IndexOf(oldTabSelectionName);
                    // When the tab being closed is the selected one, the selection moves first: to
                    // the last tab unless it is the last, otherwise to the first. For example,
                    // closing selected index 2 of three tabs selects index 0.
                    if (indexOfOldItem == indexOfNewItem)
                    {
                        if (indexOfOldItem < lastTabIndex)
                        {
                            Dispatcher.BeginInvoke(new Action(() => tabQueryControl.SelectedIndex = lastTabIndex));
                        }
                        else if (indexOfOldItem > firstTabIndex)
                        {
                            Dispatcher.BeginInvoke(new Action(() => tabQueryControl.SelectedIndex = firstTabIndex));
                        }
                    }
                    
                    // Posted after the selection change, so at equal priority the dispatcher moves
                    // the selection before the tab is removed.
                    var t = Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (sevm.QueryTabs.Count > 1)
                            sevm.QueryTabs.Remove(selectedQueryTab);
                        else
                        {
                            // The only remaining query tab is reset rather than removed, so at
                            // least one query tab stays open; the " *" suffix and IsSaved false
                            // mark it as new and unsaved, and a null Path leaves it unattached to
                            // any file.
                            string newQueryName = GenerateFileName.NextAvailableFilename(
                                System.IO.Path.Combine(sevm.LocalPath, "Query.sql"));
                            selectedQueryTab.Header = Path.GetFileNameWithoutExtension(newQueryName) + " *";
                            selectedQueryTab.Text = " ";
                            selectedQueryTab.IsSaved = false;
                            selectedQueryTab.Path = null;
                        }
                    }));
                }
            }
            else if (tabControl.Name == "tabControl")
            {
                string SelectedTabHeader = ((TabItemVM)tabItem.Header).Header;
                TabItemVM removedTab = sevm.OutputTabItems.Where(o => o.Header == SelectedTabHeader).FirstOrDefault();

                // Removal matches by header, so with duplicate headers the first matching tab is
                // removed.
                sevm.OutputTabItems.Remove(removedTab);

                // Assigning the property to itself runs its setter again with the same collection.
                sevm.OutputTabItems = sevm.OutputTabItems;
            }
        }

        private void TabQueryControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabItem item = VisualUpwardSearch<TabItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                // Any exception, for example a header that is not a QueryTab, is swallowed and
                // SelectedQueryTab is left unchanged.
                try
                {
                    string SelectedTabHeader = ((SQLExecuterVM.QueryTab)item.Header).Header;
                    SQLExecuterVM.QueryTab SelectedTab = sevm.QueryTabs.Where(q => q.Header == SelectedTabHeader).FirstOrDefault();

                    sevm.SelectedQueryTab = SelectedTab;
                }
                catch
                {
                }
            }
        }


        private void TabControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabItem item = VisualUpwardSearch<TabItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                // Records the right-clicked output tab as SelectedOutputTabItem; unlike the query
                // tab handler, a failed cast here is not caught.
                string SelectedTabHeader = ((TabItemVM)item.Header).Header;
                TabItemVM SelectedTab = sevm.OutputTabItems.Where(o => o.Header == SelectedTabHeader).FirstOrDefault();

                sevm.SelectedOutputTabItem = SelectedTab;
            }


        }


        private void Close(object sender, RoutedEventArgs e)
        {
            base.Close();
        }


        private async void MyWindow_ContentRendered(object sender, EventArgs e)
        {
            // Polls the whole visual tree on the UI thread, with no delay or limit, until at least
            // one TextEditor exists, then gives each editor the SQL highlighting and line numbers.
            await System.Threading.Tasks.Task.Run(() =>
            {
                    List<Visual> lst = new List<Visual>();
                    // Visual tree access has to happen on the UI thread, so each enumeration is
                    // marshalled there and the result copied back to lst.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        lst = VisualTreeEnumHelper.GetAllControls(this);
                    });
                    while (!lst.Any(i => i.GetType() == typeof(TextEditor)))
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            lst = VisualTreeEnumHelper.GetAllControls(this);
                        });

                    }

                    foreach (var x in lst)
                    {
                        if (x.GetType() == typeof(TextEditor))
                        {
                            TextEditor mytexteditor = (TextEditor)x;
                            // A fresh resource stream and reader are opened for each editor
                            // because loading the definition consumes the reader.
                            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
                                             "Data_Viewer.SQL.xshd"))
                            {
                                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(s))
                                {
                                    Application.Current.Dispatcher.Invoke(delegate
                                    {
                                        // The editor is a UI object, so its properties are set
                                        // through the dispatcher while the reader is still open.
                                        mytexteditor.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                                        mytexteditor.ShowLineNumbers = true;
                                    });
                                }

                            }
                        }
                    }
                
            });
        }


        private void MyWindow_Closing(object sender, CancelEventArgs e)
        {
            // Every query is closed through the view model before the trees are reset.
            sevm.CloseQuery("All");
            TreeViewItem myItem =
            myTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;

            // ContainerFromIndex gives null when the first container has not been generated, so
            // the check is needed. Selecting and then deselecting it leaves the tree with no
            // selection, and the brief selection runs TreeView_SelectedItemChanged, which may set
            // SelectedTable to that first item.
            if (myItem != null)
            {
                myItem.IsSelected = true;
                myItem.IsSelected = false;
            }

            TreeViewItem myQueryItem =
            queriesTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;

            if (myQueryItem != null)
            {
                myQueryItem.IsSelected = true;
                myQueryItem.IsSelected = false;
            }
        }




    }

    /// <summary>
    /// Keeps the list in a static field while the recursion fills it; each call replaces the field
    /// with a new list, so a list returned earlier is not changed by later calls.
    /// </summary>
    public class VisualTreeEnumHelper
    {

        private static List<Visual> _lst;

        public static List<Visual> GetAllControls(Visual vElementRoot)
        {
            _lst = new List<Visual>();
            EnumVisualTree(vElementRoot);
            return _lst;
        }

        private static void EnumVisualTree(Visual vElementRoot)
        {
            // We'll go through every child
            for (int i = 0; (i
                        <= (VisualTreeHelper.GetChildrenCount(vElementRoot) - 1)); i++)
            {
                // vChild as a Visual is passed through out recursion.
                Visual vChild = ((Visual)(VisualTreeHelper.GetChild(vElementRoot, i)));
                // Each child is added before its descendants, giving pre-order; the root itself is
                // never added.
                _lst.Add(vChild);
                EnumVisualTree(vChild);
            }
        }
    }
}
