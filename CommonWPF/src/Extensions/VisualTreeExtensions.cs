using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonWPF.Extensions
{
    /// <summary>
    /// Searches of the visual tree and of tree view containers.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Nearest visual ancestor that is a T; the child itself is never tested, and reaching the
        /// root without a match yields null.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child)
          where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            var parentElement = parent as T;

            return parentElement ?? parent.FindParent<T>();
        }

        /// <summary>
        /// First visual descendant that is a T, depth-first; the element itself is not tested and
        /// null is returned when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent)
          where T : DependencyObject
        {
            return VisualDescendants(parent).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The n-th (1-based) visual descendant that is a T, in the same depth-first order as
        /// FindChild; null when there are fewer.
        /// </summary>
        public static T FindNthChild<T>(this DependencyObject parent, int n)
          where T : DependencyObject
        {
            return VisualDescendants(parent).OfType<T>().Skip(n - 1).FirstOrDefault();
        }

        /// <summary>
        /// Container of an item at any depth of the tree, found through each level's
        /// ItemContainerGenerator. Null for a null item or one without a generated container.
        /// </summary>
        public static TreeViewItem ContainerFromItem(this TreeView tree, object item)
        {
            return item == null ? null : ContainerFromItem(tree.ItemContainerGenerator, item);
        }

        private static TreeViewItem ContainerFromItem(ItemContainerGenerator generator, object item)
        {
            if (generator.ContainerFromItem(item) is TreeViewItem found)
            {
                return found;
            }

            foreach (object child in generator.Items)
            {
                if (generator.ContainerFromItem(child) is TreeViewItem container)
                {
                    found = ContainerFromItem(container.ItemContainerGenerator, item);

                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order walk: a parent with children B (which has child C) and D yields B, C, D.
        /// </summary>
        private static IEnumerable<DependencyObject> VisualDescendants(DependencyObject visual)
        {
            if (visual == null) yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i);

                yield return child;

                foreach (var c in VisualDescendants(child))
                    yield return c;
            }
        }
    }
}
