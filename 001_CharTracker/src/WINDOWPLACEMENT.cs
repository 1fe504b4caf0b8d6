using System;
using System.Runtime.InteropServices;

namespace CharTracker
{
    /// <summary>
    /// The user32 window placement, in its native layout for Get/SetWindowPlacement. It is also
    /// stored as the WindowPlacement setting, so it keeps public fields of serializable types.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT ptMinPosition;
        public POINT ptMaxPosition;
        public RECT rcNormalPosition;
    }
}
