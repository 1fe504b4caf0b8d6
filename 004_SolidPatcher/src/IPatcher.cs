// The Managed Interface IPatcher

namespace Solid.Patcher
{
	/// <summary>
	/// Public IPatcher Interface
	/// </summary>
	public interface IPatcher
	{
		#region Public Events

		/// <summary>
		/// State Change Event
		/// </summary>
		event StateChangeEventHandler StateChange;
		
		/// <summary>
		/// Status Event
		/// </summary>
		event StatusEventHandler Status;
		
		/// <summary>
		/// Update Available Event
		/// </summary>
		event UpdateAvailableEventHandler UpdateAvailable;
		
		/// <summary>
		/// File Download Complete Event
		/// </summary>
		event FileDownloadCompleteEventHandler FileDownloadComplete;

		/// <summary>
		/// Allow Restart Event
		/// </summary>
		event AllowRestartEventHandler AllowRestart;
		
		/// <summary>
		/// Perform Restart Event
		/// </summary>
		event PerformRestartEventHandler PerformRestart;
		
		/// <summary>
		/// Pre Process Event
		/// </summary>
		event PreProcessEventHandler PreProcess;
		
		/// <summary>
		/// Post Process Event
		/// </summary>
		event PostProcessEventHandler PostProcess;
		
		/// <summary>
		/// Log Event
		/// </summary>
		event LogEventHandler Log;
		
		/// <summary>
		/// Error Event
		/// </summary>
		event ErrorEventHandler Error;

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a package to the patcher configuration; name, url of the package folder, where to place the downloaded files
		/// </summary>
		bool AddPackage(string packageName, string packageURL, string outputPath);
		
		/// <summary>
		/// Adds a package to the patcher configuration; name, url of the package folder, where to place the downloaded files,
		/// and specific package properties.
		/// </summary>
		bool AddPackageOptions(string packageName, string packageURL, string outputPath, PatcherPackageOptions packageOptions);
		
		/// <summary>
		/// Removes a package from the patcher configuration
		/// </summary>
		bool RemovePackage(string packageName);
		
		/// <summary>
		/// Gets the default patcher options from the patcherlib
		/// </summary>
		bool GetDefaultPatcherOptions(out PatcherOptions patcherOptions);
		
		/// <summary>
		/// Gets the current patcher options from the patcherlib
		/// </summary>
		bool GetPatcherOptions(out PatcherOptions patcherOptions);
		
		/// <summary>
		/// Sets the current patcher options for the patcherlib
		/// </summary>
		bool SetPatcherOptions(PatcherOptions patcherOptions);
		
		/// <summary>
		/// Gets the default package options from the patcherlib
		/// </summary>
		bool GetDefaultPackageOptions(out PatcherPackageOptions packageOptions);
		
		/// <summary>
		/// Gets the current options for a specific package from the patcherlib
		/// </summary>
		bool GetPackageOptions(string PackageName, out PatcherPackageOptions packageOptions);
		
		/// <summary>
		/// Sets the current options for a specific package from the patcherlib
		/// </summary>
		bool SetPackageOptions(string PackageName, PatcherPackageOptions packageOptions);

		/// <summary>
		/// Gets the active value for a specific package
		/// </summary>
		bool GetActive(string packageName, out int active);
		
		/// <summary>
		/// Sets the active value for a specific package
		/// </summary>
		bool SetActive(string packageName, int active);
		
		/// <summary>
		/// Gets the total file count for a specific package
		/// </summary>
		bool GetPackageTotalFiles(string packageName, out int totalFiles);
		
		/// <summary>
		/// Gets the file information by index for the specific package
		/// </summary>
		bool GetPackageFileInfoByIndex(string packageName, int index, out PatcherFileInfo fileInfo);
		
		/// <summary>
		/// Gets the file information by name for the specific package
		/// </summary>
		bool GetPackageFileInfoByName(string packageName, string fileName, out PatcherFileInfo fileInfo);
		
		/// <summary>
		/// Gets the user handle
		/// </summary>
		bool GetUserHandle(out int userHandle);
		
		/// <summary>
		/// Sets the user handle
		/// </summary>
		bool SetUserHandle(int userHandle);

		/// <summary>
		/// Signals to the patcher library that you are ready for any pending patcher event notifications to be passed
		/// to your application.  This method needs to be called on a regular basis depending on the needs of your
		/// application and the frequency in which you would like to provide state, status, and thread update
		/// information back to the user.
		/// </summary>
		void ProcessEvents();

		#endregion
	}
}
