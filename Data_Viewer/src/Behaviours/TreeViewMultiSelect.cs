/*
 * Adds multi-selection to a WPF TreeView through attached properties; setting AllowMultiSelection
 * to true registers mouse, key and focus handlers on the tree that see events coming from its
 * items. Selection is tracked in two places at once: an attached IsSelected flag on each
 * TreeViewItem container and the NodeVM objects in the SelectedItems collection attached to the
 * tree, which the handlers clear and fill in place. A plain click selects a single item, left Ctrl
 * toggles one, and left Shift selects the range between the last selected node and the tree's
 * SelectedItem. The Up and Down keys move a single selection through the view-model tree. Each
 * newly selected item runs the AddedToSelectionCommand found on that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interactivity;
using System.Windows.Input;
using Data_Viewer.Extensions;
using System.Collections.ObjectModel;
using CommonWPF;
using CommonWPF.Extensions;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using Data_Viewer.ViewModels.Trees.Nodes;

namespace Data_Viewer.Behaviours
{
    public static class TreeViewMultiSelect
    {
        /// <summary>
        /// A flag separate from the built-in TreeViewItem.IsSelected, set on item containers so
        /// they can show membership in the multi-selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected",
                                                                                    typeof( Boolean ),
                                                                                    typeof( TreeViewMultiSelect ), new PropertyMetadata( false ) );

        public static bool GetIsSelected( DependencyObject Object )
        {
            return (Boolean)Object.GetValue( IsSelectedProperty );
        }

        public static void SetIsSelected( DependencyObject Object, Boolean val )
        {
            Object.SetValue( IsSelectedProperty, val );
        }

        // IsFocused DependencyProperty
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused",
                                               typeof(Boolean),
                                               typeof(TreeViewMultiSelect), new PropertyMetadata(false));

        public static bool GetIsFocused(DependencyObject Object)
        {
            return (Boolean)Object.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject Object, Boolean val)
        {
            Object.SetValue(IsFocusedProperty, val);
        }

        // SelectedItems Dependency Property
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached( "SelectedItems",
                                                                                           typeof( ObservableCollection<NodeVM> ),
                                                                                           typeof( TreeViewMultiSelect ) );

        public static ObservableCollection<NodeVM> GetSelectedItems( DependencyObject Object )
        {
            return (ObservableCollection<NodeVM>)Object.GetValue( SelectedItemsProperty );
        }

        public static void SetSelectedItems( DependencyObject Object, List<TreeViewItem> val )
        {
            Object.SetValue( SelectedItemsProperty, val );
        }

        // AllowMultiSelection Dependency Property
        public static readonly DependencyProperty AllowMultiSelectionProperty = 
            DependencyProperty.RegisterAttached( "AllowMultiSelection",
                                       typeof( bool ),
                                       typeof( TreeViewMultiSelect ),
                                       new FrameworkPropertyMetadata( false, AllowMultiSelectionPropertyChanged ) );

        public static bool GetAllowMultiSelection( DependencyObject Object )
        {
            return (bool)Object.GetValue( AllowMultiSelectionProperty );
        }

        public static void SetAllowMultiSelection( DependencyObject Object, bool val )
        {
            Object.SetValue( AllowMultiSelectionProperty, val );
        }

        // DeselectOnMouseUp Dependency Property
        private static readonly DependencyProperty DeselectOnMouseUpProperty =
            DependencyProperty.RegisterAttached( "DeselectOnMouseUp",
                                       typeof( bool ),
                                       typeof( TreeViewMultiSelect ) );

        private static bool GetDeselectOnMouseUp( DependencyObject Object )
        {
            return (bool)Object.GetValue( DeselectOnMouseUpProperty );
        }

        private static void SetDeselectOnMouseUp( DependencyObject Object, bool val )
        {
            Object.SetValue( DeselectOnMouseUpProperty, val );
        }

        // AddedToSelectionCommand Dependency Property
        public static readonly DependencyProperty AddedToSelectionCommandProperty =
            DependencyProperty.RegisterAttached( "AddedToSelectionCommand",
                                       typeof( ICommand ),
                                       typeof( TreeViewMultiSelect ) );

        public static ICommand GetAddedToSelectionCommand( DependencyObject Object )
        {
            return (ICommand)Object.GetValue( AddedToSelectionCommandProperty );
        }

        public static void SetAddedToSelectionCommand( DependencyObject Object, ICommand val )
        {
            Object.SetValue( AddedToSelectionCommandProperty, val );
        }

        // Action to be taken if the Property value changes
        public static void AllowMultiSelectionPropertyChanged( DependencyObject depObj, DependencyPropertyChangedEventArgs args )
        {
            TreeView TreeView = (TreeView)depObj;

            if ( TreeView != null )
            {
                if ( (bool)args.NewValue )
                {
                    // MouseDown is registered with handledEventsToo set to true, so ItemClicked
                    // still runs after the item has handled its own press; the other handlers
                    // receive only events that are not yet handled.
                    TreeView.AddHandler( TreeViewItem.MouseDownEvent, new MouseButtonEventHandler( ItemClicked ), true );
                    TreeView.AddHandler( TreeViewItem.MouseUpEvent, new MouseButtonEventHandler( ItemReleased ) );
                    TreeView.AddHandler( TreeViewItem.PreviewKeyDownEvent, new KeyEventHandler( ItemKeyPressed ) );
                    TreeView.AddHandler(TreeViewItem.MouseRightButtonDownEvent, new MouseButtonEventHandler(ItemRightClicked));
                    TreeView.AddHandler(TreeViewItem.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(item_GotFocus));
                    TreeView.AddHandler(TreeViewItem.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(item_LostFocus));
                }
                else
                {
                    // RemoveHandler succeeds with new delegate instances because delegates to the
                    // same static method compare equal.
                    TreeView.RemoveHandler( TreeViewItem.MouseDownEvent, new MouseButtonEventHandler( ItemClicked ) );
                    TreeView.RemoveHandler( TreeViewItem.MouseUpEvent, new MouseButtonEventHandler( ItemReleased ) );
                    TreeView.RemoveHandler( TreeViewItem.PreviewKeyDownEvent, new KeyEventHandler( ItemKeyPressed ) );
                    TreeView.RemoveHandler(TreeViewItem.MouseRightButtonDownEvent, new MouseButtonEventHandler(ItemRightClicked));
                    TreeView.RemoveHandler(TreeViewItem.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler( item_GotFocus ) );
                    TreeView.RemoveHandler(TreeViewItem.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(item_LostFocus));
                }
            }
        }

        private static void ItemKeyPressed(Object sender, KeyEventArgs args)
        {
            TreeView TreeView = (TreeView)sender;
            var SelectedItems = GetSelectedItems(TreeView);

            TreeViewItem item = args.OriginalSource as TreeViewItem;

            // Keys can come from content inside an item, so a ContentControl source is mapped to
            // the TreeViewItem that contains it.
            if (item == null)
            {
                if (args.OriginalSource is ContentControl)
                {
                    item = ((ContentControl)args.OriginalSource).FindParent<TreeViewItem>();
                }

                if (item == null)
                    return;
            }

            NodeVM selectedNode = null;

            NodeVM node = (NodeVM)item.DataContext;
            // Down goes to the first child of an expanded node that has children, otherwise to the
            // next sibling, otherwise to the next sibling of the nearest ancestor that has one;
            // the FirstParent callback records each parent's sibling and stops once it is
            // non-null.
            if (args.Key == Key.Down)
            {
                if (node.Children.Count > 0 && item.IsExpanded)
                {
                    selectedNode = node.Children[0];
                }
                else
                {
                    selectedNode = node.NextSibling();

                    if (selectedNode == null)
                    {
                        node.FirstParent((NodeVM parent) =>
                        {
                            selectedNode = parent.NextSibling();
                            return selectedNode != null;
                        });
                    }
                }
            }
            else if (args.Key == Key.Up)
            {
                // Up goes to the previous sibling, or to the parent when there is none; if that
                // sibling is expanded and has children, it goes to its last child instead, which
                // is only one level deep.
                selectedNode = node.PreviousSibling();

                if (selectedNode == null)
                {
                    selectedNode = node.Parent;
                }
                else
                {
                    if (selectedNode.Children.Count > 0 && selectedNode.IsExpanded)
                    {
                        selectedNode = selectedNode.Children[selectedNode.Children.Count - 1];
                    }
                }
            }

            TreeViewItem next = TreeView.ContainerFromItem(selectedNode);

            // Keys other than Up and Down leave selectedNode null, so this guard skips the
            // selection change; it also skips it when the target has no generated container.
            if (selectedNode != null && next != null)
            {
                // Moving by key collapses the selection to one item: flags and collection are
                // reset, the new item is marked and its command runs, and then focus moves to it.
                DeselectAll(TreeView);

                SelectedItems.Clear();
                SetIsSelected(next, true);
                SelectedItems.Add(selectedNode);

                ExecuteNodeSelectionCommand(next);

                next.Focus();
            }
        }

        private static void ItemClicked( Object sender, MouseButtonEventArgs e )
        {
            TreeView TreeView = (TreeView)sender;
            ObservableCollection<NodeVM> SelectedItems = GetSelectedItems( TreeView );

            TreeViewItem Item = FindTreeViewItem( e.OriginalSource );

            if ( Item == null )
                return;

            // The press is ignored unless the item's built-in IsSelected is already true.
            if ( !Item.IsSelected )
                return;

            NodeVM node = (NodeVM)Item.DataContext;

            // A right press is handled here only while nothing is selected; right presses on an
            // existing selection are left to ItemRightClicked.
            if ( e.LeftButton == MouseButtonState.Pressed
                    || ( e.RightButton == MouseButtonState.Pressed && SelectedItems.Count == 0 ) )
            {
                // Only the left Ctrl key is checked. It toggles the item in and out of the
                // selection, and the command runs only when the item is added.
                if ( Keyboard.IsKeyDown( Key.LeftCtrl ) )
                {
                    if ( !GetIsSelected( Item ) )
                    {
                        SelectedItems.Add( node );
                        SetIsSelected( Item, true );
                        ExecuteNodeSelectionCommand( Item );
                    }
                    else
                    {
                        SelectedItems.Remove( node );
                        SetIsSelected( Item, false );
                    }
                }
                else if ( Keyboard.IsKeyDown( Key.LeftShift ) && SelectedItems.Count > 0 )
                {
                    // The anchor is the node added most recently. The range is rebuilt from
                    // scratch up to the tree's SelectedItem, and the command runs once for the
                    // clicked item, not once for each node in the range.
                    Data_Viewer.ViewModels.Trees.Nodes.NodeVM n1 = SelectedItems.Last();
                    DeselectAll( TreeView );
                    SelectedItems.Clear();

                    SelectRange( TreeView, n1, (Data_Viewer.ViewModels.Trees.Nodes.NodeVM )TreeView.SelectedItem, SelectedItems );
                    ExecuteNodeSelectionCommand( Item );
                }
                else
                {
                    // A plain press on an item that is already flagged keeps the whole selection
                    // until the button is released, so the group is still intact if a drag begins
                    // in the meantime.
                    if ( GetIsSelected( Item ) )
                    {
                        SetDeselectOnMouseUp( TreeView, true );
                        return;
                    }

                    SelectSingle( TreeView, Item );
                }
            }
        }

        /// <summary>
        /// Completes the deferred single selection set up in ItemClicked; the flag is cleared first
        /// so the next release does nothing.
        /// </summary>
        private static void ItemReleased( object sender, MouseButtonEventArgs e )
        {
            TreeView TreeView = (TreeView)sender;

            if ( GetDeselectOnMouseUp( TreeView ) )
            {
                SetDeselectOnMouseUp( TreeView, false );

                TreeViewItem Item = FindTreeViewItem( e.OriginalSource );

                if ( Item != null )
                {
                    SelectSingle( TreeView, Item );
                }
            }
        }

        /// <summary>
        /// A right press on an item outside the selection replaces the selection with that item
        /// without running the command; a right press on a selected item keeps the current group.
        /// </summary>
        private static void ItemRightClicked(Object Sender, MouseButtonEventArgs e)
        {
            TreeView TreeView = (TreeView)Sender;

            TreeViewItem Item = FindTreeViewItem(e.OriginalSource);

            if (Item == null)
                return;

            if (GetIsSelected(Item))
                return;

            var node = (NodeVM)Item.DataContext;

            ObservableCollection<NodeVM> SelectedItems = GetSelectedItems(TreeView);

            DeselectAll(TreeView);

            SelectedItems.Clear();
            SelectedItems.Add(node);
            SetIsSelected(Item, true);
        }

        /// <summary>
        /// Clears the flag recursively, but only through generated containers; a child whose
        /// container is not generated returns null and is skipped.
        /// </summary>
        private static void DeselectAll( TreeViewItem Item )
        {
            SetIsSelected( Item, false );

            for ( int Counter = 0; Counter < Item.Items.Count; Counter++ )
            {
                TreeViewItem child = Item.ItemContainerGenerator.ContainerFromIndex( Counter ) as TreeViewItem;

                if ( child == null )
                    continue;

                DeselectAll( child );
            }
        }

        private static void DeselectAll( TreeView TreeView )
        {
            for ( int Counter = 0; Counter < TreeView.Items.Count; Counter++ )
            {
                TreeViewItem child = TreeView.ItemContainerGenerator.ContainerFromIndex( Counter ) as TreeViewItem;

                if ( child == null )
                    continue;

                DeselectAll( child );
            }
        }

        private static void SelectSingle( TreeView TreeView, TreeViewItem Item )
        {
            var node = (NodeVM)Item.DataContext;

            var SelectedItems = GetSelectedItems( TreeView );

            // The tree is cleared only when something is selected, and the clicked item is then
            // added whether or not the collection was empty.
            if ( SelectedItems.Count > 0 )
            {
                DeselectAll( TreeView );
                SelectedItems.Clear();
            }

            SelectedItems.Add( node );
            SetIsSelected( Item, true );
            ExecuteNodeSelectionCommand( Item );
        }

        public static void SelectRange( ItemsControl Control, NodeVM N1, NodeVM N2, ICollection<NodeVM> SelectedItems )
        {
            NodeVM End = null;
            // End starts null, meaning neither endpoint has been reached yet.
            SelectRange( Control, N1, N2, SelectedItems, ref End );
        }

        /// <summary>
        /// Pre-order walk over generated containers. Before an endpoint is found End is null; the
        /// first endpoint met is selected and End becomes the other one; from then on every node is
        /// selected until End. Example: siblings A, B, C, D with N1 = D and N2 = B: A is skipped, B
        /// matches and sets End = D, C is selected, and D matches End and returns true. If the
        /// second endpoint is never reached, every node after the first is selected and false is
        /// returned.
        /// </summary>
        private static bool SelectRange( ItemsControl Control, NodeVM N1, NodeVM N2, ICollection<NodeVM> SelectedItems ,
                                        ref NodeVM End )
        {
            for ( int Counter = 0; Counter < Control.Items.Count; Counter++ )
            {
                TreeViewItem item = Control.ItemContainerGenerator.ContainerFromIndex( Counter ) as TreeViewItem;

                if ( item == null )
                    continue;

                NodeVM node = (NodeVM)item.DataContext;

                if ( End != null )
                {
                    SetIsSelected( item, true );
                    SelectedItems.Add( node );
                    if ( node == End )
                    {
                        return true;
                    }
                }
                else
                {
                    if ( node == N1 || node == N2 )
                    {
                        SetIsSelected( item, true );
                        SelectedItems.Add( node );
                        // When both endpoints are the same node, only that node is selected.
                        if ( N1 == N2 )
                        {
                            return true;
                        }
                        if ( node == N1 )
                        {
                            End = N2;
                        }
                        else if ( node == N2 )
                        {
                            End = N1;
                        }
                    }
                }

                // Recurses into each item's children before moving on to its next sibling, so
                // expanded descendants that lie between the endpoints are included; a true result
                // unwinds the whole walk.
                if ( SelectRange( item, N1, N2, SelectedItems, ref End ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the item's DataContext as the command parameter and runs the command only when
        /// CanExecute allows it.
        /// </summary>
        private static void ExecuteNodeSelectionCommand( DependencyObject Object )
        {
            ICommand Command = GetAddedToSelectionCommand( Object );

            if ( Command != null )
            {
                object arg = ( (TreeViewItem)Object ).DataContext;

                if ( Command.CanExecute( arg ) )
                {
                    Command.Execute( arg );
                }
            }
        }

        /// <summary>
        /// Climbs visual parents recursively until it finds a TreeViewItem, and returns null for a
        /// source that is not a DependencyObject or that has no TreeViewItem ancestor.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(Object obj)
        {
            DependencyObject dep = obj as DependencyObject;

            if (dep == null)
            {
                return null;
            }

            if (dep is TreeViewItem)
            {
                return (TreeViewItem)dep;
            }

            return FindTreeViewItem(VisualTreeHelper.GetParent(dep));
        }

        /// <summary>
        /// Clears IsFocused on the item that is losing keyboard focus.
        /// </summary>
        private static void item_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TreeViewItem control = e.OldFocus as TreeViewItem;
            TreeViewItem next = e.NewFocus as TreeViewItem;

            if (control != null)
            {
                SetIsFocused(control, false);
            }
        }

        /// <summary>
        /// Sets IsFocused on the item that is receiving keyboard focus; together with
        /// item_LostFocus this keeps the flag on the focused item only.
        /// </summary>
        private static void item_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TreeViewItem control = e.OldFocus as TreeViewItem;
            TreeViewItem next = e.NewFocus as TreeViewItem;

            if (next != null)
            {
                SetIsFocused(next, true);
            }
        }
    }
}
