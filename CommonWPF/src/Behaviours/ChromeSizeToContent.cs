using System;
using System.Windows;

namespace CommonWPF.Behaviours
{
    /// <summary>
    /// Sizes a window to its content. A window with a WindowChrome measures its first size before
    /// the template is in place, so the size is taken again once the content has rendered.
    /// Setting false then true re-fits a window whose content changed.
    /// </summary>
    public static class ChromeSizeToContent
    {
        public static readonly DependencyProperty ChromeSizeToContentProperty = DependencyProperty.RegisterAttached("ChromeSizeToContent", typeof(bool), typeof(ChromeSizeToContent), new PropertyMetadata(false, ChromeSizeToContentChanged));

        public static bool GetChromeSizeToContent(Window window)
        {
            return (bool)window.GetValue(ChromeSizeToContentProperty);
        }

        public static void SetChromeSizeToContent(Window window, bool value)
        {
            window.SetValue(ChromeSizeToContentProperty, value);
        }

        private static void ChromeSizeToContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Window window = (Window)obj;

            if (!(bool)args.NewValue)
            {
                window.SizeToContent = SizeToContent.Manual;
                return;
            }

            window.SizeToContent = SizeToContent.WidthAndHeight;

            if (!window.IsLoaded)
            {
                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    window.ContentRendered -= handler;

                    if (GetChromeSizeToContent(window))
                    {
                        window.SizeToContent = SizeToContent.Manual;
                        window.SizeToContent = SizeToContent.WidthAndHeight;
                    }
                };
                window.ContentRendered += handler;
            }
        }
    }
}
