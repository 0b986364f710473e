using System.Windows;
using System.Windows.Media;

namespace DockableWindows
{
    internal static class Extensions
    {
        /// <summary>
        /// A helper extension method used for quick searching of a parent element (sender).
        /// </summary>
        /// <typeparam name="T">The type of the parent element.</typeparam>
        /// <param name="child">The child dependency object.</param>
        /// <returns>The parent element or <see langword="null"/> if it could not be found.</returns>
        public static T FindParent<T>(this DependencyObject child)
          where T : DependencyObject
        {
            // Walks up the visual tree one level per call, recursively; the child itself is never
            // tested, and reaching the root without a match yields null.
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            var parentElement = parent as T;

            return parentElement ?? parent.FindParent<T>();
        }
    }
}
