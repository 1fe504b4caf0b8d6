/*
 * Mirrors the Win32 WINDOWPLACEMENT layout with sequential structs whose fields line up
 * one-for-one with the native ones when marshalled.
 */
using System;
using System.Runtime.InteropServices;
namespace XAMLUtilities.Win32 {
    /// <summary>
    /// Sequential layout keeps declaration order, so reordering or retyping any field shifts every
    /// later native offset.
    /// </summary>
    [StructLayout(layoutKind: LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT {
        /// <summary>
        /// Win32 expects length to hold the struct size before a call, which here is 12 + 16 + 16 =
        /// 44 bytes.
        /// </summary>
        public System.Int32 length;
        public System.Int32 flags;
        public System.Int32 showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    /// <summary>
    /// The native POINT and RECT hold 32-bit integers, which WINDOWPLACEMENT embeds by value.
    /// </summary>
    [StructLayout(layoutKind: LayoutKind.Sequential)]
    public struct POINT {
        public System.Int32 X;
        public System.Int32 Y;
    }

    [StructLayout(layoutKind: LayoutKind.Sequential)]
    public struct RECT {
        public System.Int32 Left;
        public System.Int32 Top;
        public System.Int32 Right;
        public System.Int32 Bottom;
    }
}
