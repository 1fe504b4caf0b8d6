/*
 * Declares two marshalable structs that mirror native records: a snapshot of patcher progress with
 * names, versions, byte counters and incoming rates, and an offered update's package type, current
 * version and available version.
 */
namespace Solid.Patcher
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Fields marshal in declaration order with UTF-16 strings, so reordering or retyping them
	/// breaks the native layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
	public struct PatcherStatus
	{
		public PatcherStates PatcherState;
		/// <summary>
		/// Copied inline as an 80-character buffer that includes the terminator, so longer names
		/// are truncated.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String CurrentName;
		public int CurrentVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String TargetName;
		public int TargetVersion;
		public PatcherPackageTypes PackageType;
		public int Active;
		public ulong TotalBytes;
		public ulong DownloadBytesLeft;
		public ulong ScanBytesLeft;
		public ulong CopyBytesTotal;
		public ulong CopyBytesLeft;
		public double MaxIncoming;
		public double AverageIncoming;
		public double CurrentIncoming;
		public ulong BytesRead;
		public ulong BytesSent;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
	public struct PatcherUpdateAvailableParam
	{
		public PatcherPackageTypes PackageType;
		/// <summary>
		/// Uses the same fixed 80-character inline buffer as the status struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String CurrentName;
		public int CurrentVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String AvailableName;
		public int AvailableVersion;
	}
}
