/*
 * Window hook for WM_GETMINMAXINFO. It finds the monitor nearest the window and reads that
 * monitor's full and work rectangles. It then rewrites the maximised position and size in the
 * MINMAXINFO that lParam points to. All other messages pass untouched, and handled is never set,
 * so the message still goes on to further processing.
 */
using System;
using System.Runtime.InteropServices;

namespace DalneTec.Common
{
    /// <summary>
    /// Window hook that keeps a maximised window within the work area of its monitor, so it does
    /// not cover the task bar.
    /// </summary>
    public static class MonitorInfForWindow
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        /// <summary>
        /// A window lying off every monitor still gets the closest one rather than none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// Must match the native MONITORINFO layout; cbSize is set to its marshalled size before
        /// GetMonitorInfo reads it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public MONITORRECT rcMonitor;
            public MONITORRECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                // When no monitor is found or the call fails, MINMAXINFO is left as it was.
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info))
                {
                    var minMaxInfo = Marshal.PtrToStructure<MINMAXINFO>(lParam);
                    // The maximised position is relative to the monitor's own top-left. With the
                    // task bar along the top of a monitor at y 0 and a work area starting at 40,
                    // this gives y 40.
                    minMaxInfo.ptMaxPosition.x = info.rcWork.Left - info.rcMonitor.Left;
                    minMaxInfo.ptMaxPosition.y = info.rcWork.Top - info.rcMonitor.Top;
                    // The maximised size is exactly the work area, which leaves out the task bar.
                    minMaxInfo.ptMaxSize.x = info.rcWork.Right - info.rcWork.Left;
                    minMaxInfo.ptMaxSize.y = info.rcWork.Bottom - info.rcWork.Top;
                    Marshal.StructureToPtr(minMaxInfo, lParam, true);
                }
            }
            // Zero is returned for every message; the result comes from the changed structure, not
            // this value.
            return IntPtr.Zero;
        }
    }
}
