using System;
using System.Runtime.InteropServices;
namespace XAMLUtilities.Win32 {
    /// <summary>
    /// Sequential layout keeps the fields in declared order, so marshalling reads them by position.
    /// </summary>
    [StructLayout(layoutKind: LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT {
        public System.Int32 length;
        public System.Int32 flags;
        public System.Int32 showCmd;
        public System.Windows.Point minPosition;
        public System.Windows.Point maxPosition;
        public System.Windows.Rect normalPosition;
    }
}
