/*
 * A resize border for a WPF window, made of eight named rectangles along its edges and corners.
 * Hovering over a rectangle sets the host window's cursor to match that edge, and pressing on it
 * posts a system command so that Windows itself runs the resize loop. The control also hooks the
 * window procedure: it answers min/max size queries and raises any proposed size below MinWidth or
 * MinHeight. The host window is found when the control loads, or is set through the Window
 * property. While the window is maximized, the control disables itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace DockableWindows
{
    /// <summary>
    /// Interaction logic for Resizer.xaml
    /// </summary>
    public partial class Resizer
    {
        /// <summary>
        /// Represent resizing direction.
        /// </summary>
        public enum ResizeDirection
        {
            /// <summary>
            /// The numeric values matter: ResizeWindow adds them to a base command code, so
            /// renumbering these members changes which edge Windows resizes.
            /// </summary>
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }

        private const int WM_SYSCOMMAND = 0x112;
        private HwndSource hwndSource;
        private Window _window;
        private bool _prevIsEnabled;

        /// <summary>
        /// Gets or sets the window that the Resizer connects to.
        /// </summary>
        public Window Window
        {
            get { return _window; }
            set
            {
                if (_window != null)
                    _window.StateChanged -= MainWindow_StateChanged;

                // The StateChanged subscription moves from the old window to the new one, so only
                // one window toggles this control's IsEnabled at a time.
                _window = value;

                if (_window != null)
                {
                    // Here the hook is NativeMethods.WindowProc. The Loaded handler instead hooks
                    // this class's own WndProc on the window it finds.
                    hwndSource = PresentationSource.FromVisual(_window) as HwndSource;
                    hwndSource.AddHook(NativeMethods.WindowProc);
                    _window.StateChanged += MainWindow_StateChanged;
                }
            }
        }

        public Resizer()
        {
            this.InitializeComponent();

            // The host window is resolved in Loaded, not here, because the control has no parent
            // window until it is in the visual tree.
            Loaded += Resizer_Loaded;

            //Attach cursor change event handlers.
            top.MouseEnter += DisplayResizeCursor;
            bottom.MouseEnter += DisplayResizeCursor;
            left.MouseEnter += DisplayResizeCursor;
            right.MouseEnter += DisplayResizeCursor;
            topLeft.MouseEnter += DisplayResizeCursor;
            topRight.MouseEnter += DisplayResizeCursor;
            bottomLeft.MouseEnter += DisplayResizeCursor;
            bottomRight.MouseEnter += DisplayResizeCursor;

            top.MouseLeave += ResetCursor;
            bottom.MouseLeave += ResetCursor;
            left.MouseLeave += ResetCursor;
            right.MouseLeave += ResetCursor;
            topLeft.MouseLeave += ResetCursor;
            topRight.MouseLeave += ResetCursor;
            bottomLeft.MouseLeave += ResetCursor;
            bottomRight.MouseLeave += ResetCursor;
            // The control's own MouseLeave also resets the cursor, so a pointer that leaves the
            // whole border without crossing a rectangle's edge still gets the arrow back.
            MouseLeave += ResetCursor;

            //Attach resize event handlers.
            top.PreviewMouseDown += Resize;
            bottom.PreviewMouseDown += Resize;
            left.PreviewMouseDown += Resize;
            right.PreviewMouseDown += Resize;
            topLeft.PreviewMouseDown += Resize;
            topRight.PreviewMouseDown += Resize;
            bottomLeft.PreviewMouseDown += Resize;
            bottomRight.PreviewMouseDown += Resize;
        }

        private void Resizer_Loaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
                _window.StateChanged -= MainWindow_StateChanged;
            // Window.GetWindow is preferred. The application's main window is the fallback. If
            // neither exists, _window stays null and every handler below returns early.
            _window = Window.GetWindow(this);
            if (_window == null)
            {
                _window = Application.Current.MainWindow;
                if (_window == null)
                {
                    return;
                }
            }

            hwndSource = PresentationSource.FromVisual(_window) as HwndSource;
            hwndSource.AddHook(WndProc);
            _window.StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// Disabling the control while maximized keeps the border from starting resizes on a
        /// maximized window. For example, if IsEnabled is true when the window maximizes, it is
        /// saved as true and then set to false. On restore it is set back to true. If the control
        /// was already disabled before maximizing, it stays disabled after restore.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (_window == null) return;

            if (_window.WindowState == WindowState.Maximized)
            {
                _prevIsEnabled = IsEnabled;
                IsEnabled = false;
            }
            else
            {
                if (!IsEnabled)
                    IsEnabled = _prevIsEnabled;
            }
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            if (_window == null) return;

            // The switch keys on the rectangle's XAML Name, so renaming an element in Resizer.xaml
            // silently drops it into the default branch.
            var direction = (sender as System.Windows.Shapes.Rectangle).Name;
            switch (direction)
            {
                case "top":
                    _window.Cursor = Cursors.SizeNS;
                    break;

                case "bottom":
                    _window.Cursor = Cursors.SizeNS;
                    break;

                case "left":
                    _window.Cursor = Cursors.SizeWE;
                    break;

                case "right":
                    _window.Cursor = Cursors.SizeWE;
                    break;

                case "topLeft":
                    _window.Cursor = Cursors.SizeNWSE;
                    break;

                case "topRight":
                    _window.Cursor = Cursors.SizeNESW;
                    break;

                case "bottomLeft":
                    _window.Cursor = Cursors.SizeNESW;
                    break;

                case "bottomRight":
                    _window.Cursor = Cursors.SizeNWSE;
                    break;

                default:
                    break;
            }
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            if (_window == null) return;

            // Prevent distortion of MainWindow's cursor when left mouse button is pressed (main window resizing).
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                _window.Cursor = Cursors.Arrow;
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {
            if (_window == null) return;
            // Each case sets the cursor at once rather than waiting for a MouseEnter, and then
            // starts the native resize in the matching direction.
            var direction = (sender as System.Windows.Shapes.Rectangle).Name;
            switch (direction)
            {
                case "top":
                    _window.Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Top);
                    break;

                case "bottom":
                    _window.Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Bottom);
                    break;

                case "left":
                    _window.Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Left);
                    break;

                case "right":
                    _window.Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Right);
                    break;

                case "topLeft":
                    _window.Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;

                case "topRight":
                    _window.Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.TopRight);
                    break;

                case "bottomLeft":
                    _window.Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;

                case "bottomRight":
                    _window.Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;

                default:
                    break;
            }
            e.Handled = true;
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            // The command code is the base plus the direction value. For example, BottomRight (8)
            // sends 61448 and Left (1) sends 61441.
            NativeMethods.SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// A callback of the subclassed MainWindow procedure.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (_window == null) return IntPtr.Zero;
            switch (msg)
            {
                case NativeMethods.WM_GETMINMAXINFO:
                    // NativeMethods.WmGetMinMaxInfo fills the structure that lParam points to, and
                    // handled stops WPF from also processing the message.
                    NativeMethods.WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;

                case NativeMethods.WM_WINDOWPOSCHANGING:
                    NativeMethods.WINDOWPOS wp = (NativeMethods.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(NativeMethods.WINDOWPOS));

                    // Moves without a size change are passed through untouched, since there is no
                    // size to clamp.
                    if ((wp.flags & (int)NativeMethods.SetWindowPosFlags.SWP_NOSIZE) != 0)
                        return IntPtr.Zero;

                    Window wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                    if (wnd == null)
                        return IntPtr.Zero;

                    bool changedPos = false;

                    // Check min size of the window
                    if (wp.cx < _window.MinWidth)
                    {
                        wp.cx = (int)_window.MinWidth;
                        changedPos = true;
                    }

                    if (wp.cy < _window.MinHeight)
                    {
                        wp.cy = (int)_window.MinHeight;
                        changedPos = true;
                    }

                    // The structure is written back only when a clamp happened. Otherwise the
                    // message is left unhandled for the default procedure.
                    if (!changedPos)
                        return IntPtr.Zero;

                    // Writing the changed WINDOWPOS back into lParam is what makes Windows use the
                    // clamped size, because the structure was copied out by PtrToStructure.
                    Marshal.StructureToPtr(wp, lParam, true);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }
    }
}
