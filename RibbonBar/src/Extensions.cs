/*
 * Walks up the visual tree from the child's parent and returns the first ancestor of type T, or
 * null past the root; the child itself is never tested.
 */
using System.Windows;
using System.Windows.Media;

namespace RibbonBar
{
    internal static class Extensions
    {
        public static T FindParent<T>(this DependencyObject child)
          where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            var parentElement = parent as T;

            return parentElement ?? parent.FindParent<T>();
        }
    }
}
