/*
 * Declares the user32 functions and the sequential struct layouts they marshal, plus two managed
 * helpers. GetMousePosition turns the native cursor POINT into a WPF Point. WindowProc is hooked
 * into a window's message loop and reacts only to WM_GETMINMAXINFO, passing it to WmGetMinMaxInfo.
 * That method copies out the MINMAXINFO the system supplies, fits the maximised bounds to the
 * nearest monitor's work area and writes the struct back. GetTopWindow and GetWindow with
 * GW_HWNDNEXT let callers walk the windows from top to bottom.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DockableWindows
{
    /// <summary>
    /// user32 calls behind the cursor position, the z-order walk and the borderless windows
    /// (Windows only).
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_GETMINMAXINFO = 0x24;
        public const int WM_WINDOWPOSCHANGING = 0x46;
        public const uint GW_HWNDNEXT = 2;
        /// <summary>
        /// With this flag, MonitorFromWindow returns the monitor nearest the window even when the
        /// window lies off every monitor.
        /// </summary>
        const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        [Flags]
        public enum SetWindowPosFlags
        {
            SWP_NOSIZE = 0x0001
        }

        [StructLayout(LayoutKind.Sequential)]
        struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// The field order must match the native struct, because it is copied from and back to the
        /// system's buffer; swapping two POINTs would put the maximised size in the wrong slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        /// <summary>
        /// Cursor position in screen pixels, the unit PointToScreen returns.
        /// </summary>
        public static Point GetMousePosition()
        {
            POINT p;
            GetCursorPos(out p);
            return new Point(p.x, p.y);
        }

        /// <summary>
        /// HwndSourceHook for the borderless windows: without a frame, the system would maximise
        /// them over the whole monitor, task bar included.
        /// </summary>
        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }
            // Every other message passes on with handled left false.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the maximised size and position to the work area of the window's monitor, in
        /// coordinates relative to that monitor.
        /// </summary>
        public static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // With a zero handle the system's defaults are written back unchanged.
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO info = new MONITORINFO();
                // GetMonitorInfo needs cbSize set to the struct's size before the call.
                info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                GetMonitorInfo(monitor, ref info);
                RECT work = info.rcWork;
                RECT area = info.rcMonitor;
                // The offsets are relative to the monitor's corner. For example, a monitor at
                // (1920,0) with work area (1920,0)-(3840,1040) gives position (0,0) and size
                // 1920×1040, which leaves the bottom 40-pixel task bar uncovered.
                mmi.ptMaxPosition.x = work.left - area.left;
                mmi.ptMaxPosition.y = work.top - area.top;
                mmi.ptMaxSize.x = work.right - work.left;
                mmi.ptMaxSize.y = work.bottom - work.top;
            }
            // PtrToStructure made a copy, so the edits reach the system only through this
            // write-back.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
