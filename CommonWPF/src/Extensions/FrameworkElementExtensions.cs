using System;
using System.Windows;

namespace CommonWPF.Extensions
{
    /// <summary>
    /// Deferring work until an element is loaded or shown.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Runs the action at once when the element is loaded, otherwise once on its next Loaded.
        /// </summary>
        public static void ExecuteOnLoad(this FrameworkElement element, Action action)
        {
            if (element.IsLoaded)
            {
                action();
                return;
            }

            RoutedEventHandler handler = null;
            handler = (sender, e) =>
            {
                element.Loaded -= handler;
                action();
            };
            element.Loaded += handler;
        }

        /// <summary>
        /// Runs the action at once when the element is visible, otherwise once when IsVisible
        /// next turns true.
        /// </summary>
        public static void ExecuteOnVisible(this FrameworkElement element, Action action)
        {
            if (element.IsVisible)
            {
                action();
                return;
            }

            DependencyPropertyChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                if ((bool)e.NewValue)
                {
                    element.IsVisibleChanged -= handler;
                    action();
                }
            };
            element.IsVisibleChanged += handler;
        }
    }
}
