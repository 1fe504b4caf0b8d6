/*
 * Reads and writes a WPF window's placement through the Win32 GetWindowPlacement and
 * SetWindowPlacement calls on the handle from WindowInteropHelper.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace XAMLUtilities.Win32
{
    public static class WindowPlacement
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);


        public static WINDOWPLACEMENT GetWindowPlacement(this Window window)
        {
            // Handle is zero until the window's native window exists; the call then fails and a
            // zeroed WINDOWPLACEMENT is returned.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            WINDOWPLACEMENT placement;
            if (GetWindowPlacement(hwnd, out placement))
            {
                return placement;
            }
            return default(WINDOWPLACEMENT);
        }

        public static void SetWindowPlacement(this Window window, ref WINDOWPLACEMENT placement)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The Win32 result is discarded, so a failed set is not reported.
            SetWindowPlacement(hwnd, ref placement);
        }


    }
}
