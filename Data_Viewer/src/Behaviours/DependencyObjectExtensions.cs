using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Data_Viewer.Behaviours
{
    /// <summary> 
    /// A static class that defines extension methods for <see cref="DependencyObject"/>
    /// to enable getting visual ancestors and descendants. 
    /// </summary> 
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Gets the first descendant of a given visual that is of the given type
        /// by searching the visual tree in depth-first fashion.
        /// </summary>
        /// <typeparam name="T">An object type deriving from DependencyObject.</typeparam>
        /// <param name="visual">The visual whose tree will be searched.</param>
        /// <returns>The first descendant of the given visual that is of the desired type.</returns>
        public static T GetVisualDescendant<T>(this DependencyObject visual) where T : DependencyObject
        {
            // Returns null when the visual is null or no descendant is a T. The visual itself is
            // never tested.
            return visual.GetVisualDescendants().FirstOrDefault((d) => d is T) as T;
        }

        /// <summary>
        /// Gets the visual descendants of a visual in depth-first fashion.
        /// </summary>
        /// <param name="visual">The visual to get the visual descendants of.</param>
        /// <returns>A collection of the visual descendants of the visual in depth-first order.</returns>
        public static System.Collections.Generic.IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject visual)
        {
            // This is an iterator, so the null check runs on first enumeration, not at the call.
            // Order is pre-order: a parent with children B (which has child C) and D yields B, C,
            // D.
            if (visual == null) yield break;

            // Retrieve the number of children of the visual object.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                // Retrieve the child visual object at the specified index value.
                var child = System.Windows.Media.VisualTreeHelper.GetChild(visual, i);

                // Return the child visual.
                yield return child;

                // Repeat this operation for the children of the child.
                foreach (var c in child.GetVisualDescendants())
                    yield return c;
            }
        }
    }
}
