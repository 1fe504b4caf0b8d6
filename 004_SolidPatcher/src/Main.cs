using System;
using System.Runtime.InteropServices;

// Main Data Structures and Definitions

namespace Solid.Patcher
{
	#region Public Structures

	/// <summary>
	/// Structure that holds the general file information
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherFileInfo
	{
		/// <summary>
		/// Field order and sizes must match the native struct. With ANSI marshaling, the default
		/// here, Name is an inline 320-byte buffer: up to 319 characters plus the terminating null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string Name;
		public ulong Size;
		public ulong BytesLeft;
		/// <summary>
		/// By default this is marshaled as a 4-byte Win32 BOOL, not a 1-byte bool.
		/// </summary>
		public bool Complete;
	};

	/// <summary>
	/// Structure that holds the general patcher options
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherOptions
	{
		/// <summary>
		/// Offsets with default packing: 0, 4, 8, then RateLimitEnabled at 12 as a 4-byte BOOL.
		/// UploadRate aligns to 16, DownloadRate sits at 24, and ConfigureFirewall at 32. Padding
		/// brings the total to 40 bytes.
		/// </summary>
		public uint CacheSize;
		public int RandomPortMin;
		public int RandomPortMax;
		public bool RateLimitEnabled;
		public long UploadRate;
		public long DownloadRate;
		public bool ConfigureFirewall;
	};

	/// <summary>
	/// Structure that holds the package specific options
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherPackageOptions
	{
		public bool BitBaseActive;
		public bool WebBaseActive;
		/// <summary>
		/// This is an inline 1024-byte buffer, which holds up to 1023 characters.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string RestartCommandLine;
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherFileDownloadCompleteParam
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string Filename;
		public ulong Size;
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherPostProcessParam
	{
		/// <summary>
		/// Each path has its own inline 320-byte buffer, so the two take 640 bytes together.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string DownloadPath;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string ProcessPath;
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherPreProcessParam
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string DownloadPath;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 320)]
		public string ProcessPath;
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct PatcherStateChangeParam
	{
		/// <summary>
		/// Enum fields cross as 4-byte ints, so the native side matches each value by its position
		/// in its enum.
		/// </summary>
		public PatcherPackageTypes PackageType;
		public PatcherStates NewState;
		public PatcherStates OldState;
		public PatcherStatus PatcherStatus;
	};

	#endregion

	#region Public Enums

	/// <summary>
	/// Enum representing the current error conditions for the patcher (close to what a Win32 defines as a typedef (DWORD)
	/// these should be numerically similar.)
	/// </summary>
	public enum PatcherErrorTypes
	{
		/// <summary>
		/// Values are implicit from zero, so Copy is 0 and Invalid is 3. Reordering shifts the
		/// codes the native side reports.
		/// </summary>
		Copy,
		RetrievePackage,
		DataFormat,
		Invalid
	};

	/// <summary>
	/// Enum representing the different types of patcher packages that can be installed
	/// </summary>
	public enum PatcherPackageTypes
	{
		/// <summary>
		/// Invalid is 0 and IncrementalVcDiff is 4. Inserting an entry shifts every later value.
		/// </summary>
		Invalid,
		Progressive,
		Incremental,
		BestFit,
		IncrementalVcDiff
	};

	/// <summary>
	/// Enum representing the different states within the patcher lib
	/// </summary>
	public enum PatcherStates
	{
		/// <summary>
		/// Invalid is 0, Idle is 1 and Failed is 13. Native states are matched by position.
		/// </summary>
		Invalid,
		Idle,
		Prepare,
		Download,
		WaitForLive,
		PreProcess,
		AllowRestart,
		PerformRestart,
		Process,
		PostProcess,
		Save,
		TaskComplete,
		AllTasksComplete,
		Failed
	};

	#endregion
}
