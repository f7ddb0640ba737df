using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DalneTec.Common
{
    /// <summary>
    /// A window's position, size and state as Windows reports them, kept in the display settings
    /// so the main window reopens where it was.
    /// </summary>
    public class WindowPlacement
    {
        public WindowPlacement()
        {
        }

        public WindowPlacement(Window window)
        {
            var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            GetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            Placement = placement;
        }

        public WINDOWPLACEMENT Placement { get; set; }

        public void SetWindowLocation(Window window)
        {
            var placement = Placement;
            placement.length = Marshal.SizeOf<WINDOWPLACEMENT>();
            SetWindowPlacement(new WindowInteropHelper(window).EnsureHandle(), ref placement);
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
    }
}
