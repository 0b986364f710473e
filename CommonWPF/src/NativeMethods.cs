using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace CommonWPF
{
    /// <summary>
    /// Win32 calls (user32, kernel32); they exist on Windows only.
    /// </summary>
    public static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// The cursor position in screen pixels.
        /// </summary>
        public static Point GetMousePosition()
        {
            POINT point;

            GetCursorPos(out point);

            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// The 8.3 form of an existing path (no spaces, usable unquoted in a command line). A path
        /// that has none, or that does not exist, is returned as given.
        /// </summary>
        public static string GetShortPath(string path)
        {
            StringBuilder buffer = new StringBuilder(260);
            uint length = GetShortPathName(path, buffer, (uint)buffer.Capacity);

            if (length > buffer.Capacity)
            {
                buffer = new StringBuilder((int)length);
                length = GetShortPathName(path, buffer, (uint)buffer.Capacity);
            }

            return length == 0 ? path : buffer.ToString();
        }
    }
}
