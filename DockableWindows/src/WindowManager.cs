using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DockableWindows
{
    /// <summary>
    /// Relays the drag and drop of floating panes to the dock panels and shows the drop
    /// indicators and the drop highlight. Not thread-bound, since Default is the default value of
    /// dependency properties; its popups are created on first use. Popups rather than windows,
    /// so they never count among the application windows that a dragged pane looks for.
    /// </summary>
    public class WindowManager
    {
        public class WindowPaneDropArgs
        {
            public WindowPaneDropArgs(WindowPane pane, Window windowOver, bool handled)
            {
                WindowPane = pane;
                WindowOver = windowOver;
                Handled = handled;
            }

            public WindowPane WindowPane { get; private set; }
            public Window WindowOver { get; private set; }
            public bool Handled { get; set; }
        }

        static readonly WindowManager _default = new WindowManager();
        public static WindowManager Default { get { return _default; } }

        public event Action<WindowPaneDropArgs> WindowDrop;
        public event Action<WindowPane, Window> WindowLeave;
        public event Action<WindowPane> WindowDrag;

        Popup _overlayPopup;
        Popup _highlightPopup;

        public WindowDockIndicatorOverlay CurrentOverlay { get; private set; }

        /// <summary>
        /// Shows the overlay centred over the anchor, on top of the other windows and without
        /// taking the focus.
        /// </summary>
        public void ShowOverlay(FrameworkElement anchor, WindowDockIndicatorOverlay overlay)
        {
            if (_overlayPopup == null)
                _overlayPopup = CreatePopup();
            if (_overlayPopup.Child != overlay)
                _overlayPopup.Child = overlay;
            CurrentOverlay = overlay;

            overlay.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Point centre = ToScreen(anchor, anchor.ActualWidth / 2, anchor.ActualHeight / 2);
            _overlayPopup.HorizontalOffset = centre.X - overlay.DesiredSize.Width / 2;
            _overlayPopup.VerticalOffset = centre.Y - overlay.DesiredSize.Height / 2;
            _overlayPopup.IsOpen = true;
            // The indicators' screen bounds are read right after this call.
            overlay.UpdateLayout();
        }

        public void HideOverlay()
        {
            if (_overlayPopup != null)
                _overlayPopup.IsOpen = false;
            CurrentOverlay = null;
            HideHighlight();
        }

        /// <summary>
        /// Covers the given area of the element, in its own coordinates, with a translucent
        /// rectangle.
        /// </summary>
        public void ShowHighlight(FrameworkElement relativeTo, double x, double y, double width, double height)
        {
            if (_highlightPopup == null)
                _highlightPopup = CreatePopup();
            if (_highlightPopup.Child == null)
                _highlightPopup.Child = new Border() { Background = new SolidColorBrush(Color.FromArgb(0x55, 0x37, 0x70, 0xC4)), BorderBrush = new SolidColorBrush(Color.FromRgb(0x37, 0x70, 0xC4)), BorderThickness = new Thickness(1) };

            Point topLeft = ToScreen(relativeTo, x, y);
            Border area = (Border)_highlightPopup.Child;
            area.Width = width;
            area.Height = height;
            _highlightPopup.HorizontalOffset = topLeft.X;
            _highlightPopup.VerticalOffset = topLeft.Y;
            if (!_highlightPopup.IsOpen)
            {
                _highlightPopup.IsOpen = true;
                // Reopened so that the indicators stay above the highlight.
                if (_overlayPopup != null && _overlayPopup.IsOpen)
                {
                    _overlayPopup.IsOpen = false;
                    _overlayPopup.IsOpen = true;
                }
            }
        }

        public void HideHighlight()
        {
            if (_highlightPopup != null)
                _highlightPopup.IsOpen = false;
        }

        public void OnWindowLocChanged(WindowPane pane)
        {
            if (WindowDrag != null)
                WindowDrag(pane);
        }

        /// <summary>
        /// The panels of the window entered react to the WindowDrag raised for the same move, so
        /// nothing more is needed here.
        /// </summary>
        public void OnWindowOver(WindowPane pane, Window window)
        {
        }

        public void OnWindowLeave(WindowPane pane, Window window)
        {
            if (WindowLeave != null)
                WindowLeave(pane, window);
        }

        /// <summary>
        /// The panels read the indicator under the cursor while they handle the drop, so the
        /// overlay is hidden only afterwards.
        /// </summary>
        public void OnWindowDrop(WindowPaneDropArgs args)
        {
            if (WindowDrop != null)
                WindowDrop(args);
            HideOverlay();
        }

        static Popup CreatePopup()
        {
            return new Popup() { AllowsTransparency = true, Placement = PlacementMode.Absolute };
        }

        /// <summary>
        /// A point of the element in the device-independent screen coordinates that an absolute
        /// popup is placed in.
        /// </summary>
        static Point ToScreen(FrameworkElement element, double x, double y)
        {
            Point p = element.PointToScreen(new Point(x, y));
            return PresentationSource.FromVisual(element).CompositionTarget.TransformFromDevice.Transform(p);
        }
    }
}
