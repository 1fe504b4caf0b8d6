namespace Solid.Patcher
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Sequential layout with Unicode strings fixes field order and width for marshaling;
	/// reordering or inserting fields breaks the native side's view of this struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
	public struct PatcherStatus
	{
		public PatcherStates PatcherState;
		/// <summary>
		/// ByValTStr embeds a fixed 80-character buffer inline; longer names are truncated when
		/// marshaled, and the buffer includes the terminating null.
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

	/// <summary>
	/// Field order here must match the native layout exactly, as with the status struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
	public struct PatcherUpdateAvailableParam
	{
		public PatcherPackageTypes PackageType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String CurrentName;
		public int CurrentVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public String AvailableName;
		public int AvailableVersion;
	}
}

namespace Solid.Patcher
{
	using System;

	public delegate void PostProcessEventHandler(String packageName,
			int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcess);
	/// <summary>
	/// The out flags must be assigned by every handler before returning, as C# requires for out
	/// parameters.
	/// </summary>
	public delegate void PreProcessEventHandler(String packageName,
			int userHandle, out bool waitForProcess, out bool performCopy,
			out bool performDelete, PatcherPreProcessParam preProcess);
	public delegate void StateChangeEventHandler(String packageName,
			int userHandle, PatcherStateChangeParam patcherStateChange);
	public delegate void StatusEventHandler(String packageName, int userHandle,
			PatcherStatus patcherStatus);
	public delegate void UpdateAvailableEventHandler(String packageName,
			int userHandle, PatcherUpdateAvailableParam updateAvailable);
	public delegate void PerformRestartEventHandler(int userHandle);
}
