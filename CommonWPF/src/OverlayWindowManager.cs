using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommonWPF.Views.Windows;

namespace CommonWPF
{
    /// <summary>
    /// Keeps one transparent OverlayWindow per owner window and places content on it, such as a
    /// drop area shown over the main window while a pane is dragged.
    /// </summary>
    public static class OverlayWindowManager
    {
        private static readonly Dictionary<Window, OverlayWindow> _overlays = new Dictionary<Window, OverlayWindow>();

        /// <summary>
        /// Shows the owner's overlay (created on first use) and puts the content on it at (x, y)
        /// in owner coordinates with the given size; content already on it is only moved.
        /// </summary>
        public static void AddOverlayContent(Window owner, FrameworkElement content, double x, double y, double width, double height)
        {
            OverlayWindow overlay;

            if (!_overlays.TryGetValue(owner, out overlay))
            {
                overlay = new OverlayWindow(owner) { Owner = owner, ShowActivated = false };

                // The overlay closes itself when its owner starts closing; it is then forgotten so
                // that a later add builds a new one.
                overlay.Closed += (sender, e) =>
                {
                    overlay.Canvas.Children.Clear();
                    if (_overlays.TryGetValue(owner, out OverlayWindow current) && current == overlay)
                    {
                        _overlays.Remove(owner);
                    }
                };

                _overlays[owner] = overlay;
                overlay.Show();
            }

            if (!overlay.Canvas.Children.Contains(content))
            {
                overlay.Canvas.Children.Add(content);
            }

            Canvas.SetLeft(content, x);
            Canvas.SetTop(content, y);
            content.Width = width;
            content.Height = height;
        }

        /// <summary>
        /// Takes the content off the owner's overlay; the overlay itself stays.
        /// </summary>
        public static void RemoveOverlayContent(Window owner, FrameworkElement content)
        {
            OverlayWindow overlay;

            if (_overlays.TryGetValue(owner, out overlay))
            {
                overlay.Canvas.Children.Remove(content);
            }
        }

        /// <summary>
        /// Closes and forgets the owner's overlay, if it has one.
        /// </summary>
        public static void DestroyOverlay(Window owner)
        {
            OverlayWindow overlay;

            if (_overlays.TryGetValue(owner, out overlay))
            {
                _overlays.Remove(owner);
                overlay.Close();
            }
        }
    }
}
