/*
 * Reports a package list's name, the current package name, the list's state and a PatcherStatus
 * value, with fixed-size string fields for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Solid.Patcher
{
    public struct PatcherPackageListStatusParam
    {
        /// <summary>
        /// Both names marshal as inline 320-character buffers, so longer names are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32 * 10)]
        public String PackageListName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32*10)]
        public String PackageName; 
        public PackageListStates State;
        public PatcherStatus PatcherStatus;
    }
}
