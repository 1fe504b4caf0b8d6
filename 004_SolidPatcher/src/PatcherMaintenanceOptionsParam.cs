/*
 * Holds two text fields of maintenance details, with marshalling attributes that fix each string's
 * native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Solid.Patcher
{
    public struct PatcherMaintenanceOptionsParam
    {
        /// <summary>
        /// When marshalled, each string fills an inline 320-character buffer, and longer text is
        /// truncated to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32*10))]
        public String ReferenceUrl;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32*10))]
        public String AdditionalInfo;
    };
}
