/*
 * Adds drag support to a WPF TreeView through attached properties: setting IsDraggable to true
 * hooks mouse and drag handlers onto the tree, and setting it to false removes them. A left-button
 * press records the TreeViewItem under the pointer and the press position in two static fields, a
 * release clears the item, and a mouse move past the system drag threshold packs the dragged nodes
 * into a DataObject and starts a move drag from the pressed item. When the tree carries a
 * TreeViewMultiSelect.SelectedItems collection, every node in it is dragged rather than only the
 * pressed one. While something is dragged over the tree, DragOver scrolls it when the pointer
 * nears the top or bottom edge.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;

namespace Data_Viewer.Behaviours
{
    public static class TreeViewDragDrop
    {
        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.RegisterAttached(
              "IsDraggable",
              typeof(Boolean),
              typeof(TreeViewDragDrop),
              new UIPropertyMetadata(false, OnDraggableChange));

        /// <summary>
        /// Optional command that receives the finished DataObject just before the drag starts, so
        /// it can inspect the data or add its own formats to it.
        /// </summary>
        public static readonly DependencyProperty DragDataProcessCommandProperty =
            DependencyProperty.RegisterAttached("DragDataProcessCommand",
            typeof(ICommand), typeof(TreeViewDragDrop),
            new PropertyMetadata(null));

        public static void SetIsDraggable(DependencyObject element, Boolean value)
        {
            element.SetValue(IsDraggableProperty, value);
        }

        public static bool GetIsDraggable(DependencyObject element)
        {
            return (bool)element.GetValue(IsDraggableProperty);
        }

        public static ICommand GetDragDataProcessCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragDataProcessCommandProperty);
        }

        public static void SetDragDataProcessCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragDataProcessCommandProperty, value);
        }

        /// <summary>
        /// Runs only when IsDraggable changes value. The handlers are static methods, so removing
        /// them with -= matches the delegates that were added earlier.
        /// </summary>
        public static void OnDraggableChange(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (!(depObj is TreeView treeView))
                return;

            if ((bool)args.NewValue)
            {
                treeView.PreviewMouseLeftButtonDown += TreeView_PreviewMouseLeftButtonDown;
                treeView.PreviewMouseLeftButtonUp += TreeView_PreviewMouseLeftButtonUp;
                treeView.MouseMove += TreeView_MouseMove;

                treeView.DragOver += Treeview_DragOver;
            }
            else
            {
                treeView.PreviewMouseLeftButtonDown -= TreeView_PreviewMouseLeftButtonDown;
                treeView.PreviewMouseLeftButtonUp -= TreeView_PreviewMouseLeftButtonUp;
                treeView.MouseMove -= TreeView_MouseMove;

                treeView.DragOver -= Treeview_DragOver;
            }
        }

        private static void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            TreeView tree = (TreeView)sender;

            // Nothing to drag if the press was not on an item, the button has since been released,
            // or the tree has no selected item.
            if (_pressedItem == null || tree.SelectedItem == null)
                return;

             // Both positions are taken relative to the same root (null), so the difference
             // measures how far the pointer has moved since the press.
             var currentPosition = e.GetPosition(null);

             var diff = currentPosition - _pressedPoint;

             if (e.LeftButton == MouseButtonState.Pressed &&
                 (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                  Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)) 
             {
                 if (tree.SelectedItem == null)
                 {
                     return;
                 }

                 // An attached multi-select collection takes precedence: all of its nodes are
                 // dragged, whichever item was pressed; only without it does the pressed item's
                 // DataContext supply the single node.
                 var selectedItems = TreeViewMultiSelect.GetSelectedItems(tree);
                 NodeVM node = null;
                 if (selectedItems == null)
                 {
                     node = _pressedItem.DataContext as NodeVM;
                     if (node == null)
                     {
                         return;
                     }
                 }

                 var data = new DataObject();
                 var nodes = selectedItems != null ? selectedItems.ToArray() : new[] { node };
                 data.SetData("Nodes", nodes);
                 // A single node is also offered as plain text, using the variable's name for a
                 // VariableNodeVM and the node's own Name otherwise, so text drop targets receive
                 // a name.
                 if (nodes.Length == 1)
                 {
                     string nodeData;
                     var variableNode = nodes[0] as VariableNodeVM;
                     nodeData = variableNode?.Variable.Name ?? nodes[0].Name;

                     data.SetData(DataFormats.Text, nodeData);
                     data.SetData(DataFormats.StringFormat, nodeData);
                 }

             data.SetData( "Source", tree );
                 // Holds only the Variable objects of the VariableNodeVM entries, so it is an
                 // empty array when no variable node is dragged.
                 data.SetData("Variables", nodes.OfType<VariableNodeVM>().Select(x => x.Variable).ToArray());
                 var command = GetDragDataProcessCommand(tree);
                 if (command != null && command.CanExecute(data))
                 {
                     command.Execute(data);
                 }

             // The drag uses the pressed item as its source and offers only the Move effect.
             DragDrop.DoDragDrop(_pressedItem, data, DragDropEffects.Move);
         }

     }

     /// <summary>
     /// Static, so a single press point and a single pressed item are shared by every tree that has
     /// this behaviour attached.
     /// </summary>
     private static Point _pressedPoint;
     private static TreeViewItem _pressedItem;

     private static void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
     {
         _pressedItem = null;
     }

     private static void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
     {
         // Cleared first, so a press that lands outside any TreeViewItem leaves no item to drag.
         _pressedItem = null;
         _pressedPoint = e.GetPosition(null);

         DependencyObject dep = (DependencyObject)e.OriginalSource;
         // Walks up the visual tree from the element that was hit to the nearest TreeViewItem that
         // contains it.
         while (dep != null && !(dep is TreeViewItem))
         {
             dep = VisualTreeHelper.GetParent(dep);
         }
         if (dep == null)
             return;

         _pressedItem = (TreeViewItem)dep;
     }

     /// <summary>
     /// Scrolls by 10 units each time DragOver fires while the pointer is within 10 units of an
     /// edge; for example, in a tree 300 high a pointer at y = 295 is past 290 and scrolls down.
     /// </summary>
     private static void Treeview_DragOver(object sender, DragEventArgs e)
     {
         var tree = sender as TreeView;
         var sv = FindVisualChild<ScrollViewer>(tree);
         double tolerance = 10;
         double verticalPos = e.GetPosition(tree).Y;
         double offset = 10;
         if (verticalPos < tolerance) // Top of visible list? 
         {
             sv.ScrollToVerticalOffset(sv.VerticalOffset - offset); //Scroll up. 
         }
         else if (verticalPos > tree.ActualHeight - tolerance) //Bottom of visible list? 
         {
             sv.ScrollToVerticalOffset(sv.VerticalOffset + offset); //Scroll down.
         }
     }

     /// <summary>
     /// Finds a given child of a visual 
     /// </summary>
     /// <typeparam name="childItem">The child element to search for</typeparam>
     /// <param name="obj">The visual parent of the child</param>
     public static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
     {
         // Depth-first search: each child is tested and then searched through its own descendants
         // before its next sibling is tried, and null is returned when no match exists.
         for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
         {
             System.Windows.DependencyObject child = VisualTreeHelper.GetChild(obj, i);
             if (child != null && child is childItem)
                 return (childItem)(object)child;
             else
             {
                 childItem childOfChild = FindVisualChild<childItem>(child);
                 if (childOfChild != null)
                     return childOfChild;
             }
         }
         return null;
     }
    }
}
