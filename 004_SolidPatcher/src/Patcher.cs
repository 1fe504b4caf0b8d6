using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

// The Managed Wrapper For The Patcher Library

namespace Solid.Patcher
{
	#region Public Event Handlers

	/// <summary>
	/// Allow Restart Event Handler
	/// This event is sent out by the Patcher after a package has been processed but before it is restarted.  This
	/// event gives the host application the chance to shutdown gracefully if needed before restarting.  If this host
	/// requirements for shutdown are not met return false to allow the patcher to continue or return true to exit.  If
	/// the host process fails to do so after the specified timeout the Patcher will force the host process to quit
	/// anyway.
	/// </summary>
	public delegate void AllowRestartEventHandler(string packageName, int userHandle, out bool allowRestart);

	/// <summary>
	/// Error Event Handler
	/// Upon an error condition being reported by the Patcher the user of the Patcher library will receive this
	/// message.  The payloads include the ErrorType that represents the current error condition.
	/// </summary>
	public delegate void ErrorEventHandler(int userHandle, PatcherErrorTypes error, string time, string message);

	/// <summary>
	/// File Download Complete Event Handler
	/// This event is sent out by the Patcher to the host after a download request for a file has been made and it has
	/// finished its download.  The payloads include the filename of the file that just completed the download and
	/// also the total size of the file.
	/// </summary>
	public delegate void FileDownloadCompleteEventHandler(string packageName, int userHandle, PatcherFileDownloadCompleteParam fileDownloadComplete);

	/// <summary>
	/// Log Event Handler
	/// This event is sent out by the Patcher when the Patcher encounters some state that might be helpful to the User
	/// of the Patcher Library.  The payloads include the time in a text string followed by the log message text
	/// within.
	/// </summary>
	public delegate void LogEventHandler(int userHandle, string time, string message);

	/// <summary>
	/// Perform Restart Event Handler
	/// This event is sent out by the Patcher after a package has been processed if the patcher requires the host process
	/// to be shut down.  After the AllowRestart event is sent out the Patcher will initiate a state change to a state
	/// that will allow the host to act appropriately to allow the patcher to process any packages it may need.  After
	/// the processing and client shutdown has occured the host process will receive the Perform Restart event
	/// after which point it should shut down the host process in a timely manner, perform any application specific
	/// self updates, and restart the host.  If this os the standalone agent then this process of the host application
	/// receiving this event followed by a self update and host application restart would be performed within the
	/// standalone agent.
	/// </summary>
	public delegate void PerformRestartEventHandler(int userHandle);

	/// <summary>
	/// Post Process Event Handler
	/// This event passed to the host process by the Patcher gives the host process a chance to perform some kind of
	/// post processing on a file that has been downloaded by the Patcher.  Post processing can be decryption, 
	/// unpacking, etc.  The host response by telling the patcher if it would like to wait for the host process to
	/// complete it's actions or not.  It is useful to have the host indicate that it wants the patcher to wait if for
	/// example the post processing that is being performed on the file is an uncompress of a self extracting executable
	/// being downloaded from the patch update site.
	/// </summary>
	public delegate void PostProcessEventHandler(string packageName, int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcess);

	/// <summary>
	/// Pre Process Event Handler
	/// This event passed to the host process by the Patcher gives the host process a chance to perform some kind of
	/// pre processing on a file that has been downloaded by the Patcher.  Preprocessing can be decryption, unpacking,
	/// MSI installs, self registration of DLL's, and numerous other tasks.  The host response by telling the patcher
	/// if it would like to wait on the task being performed in the preprocessing stage or continue without waiting.
	/// It also gives the host the option to specify to the patcher if it needs this owner to perform file copy and 
	/// delete functions or if a specific preprocess task is having this owner performs those functions for the patcher.
	/// By default the patcher will assume the copy and delete are needed unless explicitly overriden in the event.
	/// </summary>
	public delegate void PreProcessEventHandler(string packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcess);

	/// <summary>
	/// State Change Event Handler
	/// This event is sent out by the Patcher when it changes from one state to another.  States changes are always
	/// followed by a status change that shows the first progress of that state.  Mainly used as an informational
	/// interface to the patcher to determine which state the patcher is in at any given time to help coordinate
	/// possible patcher operations.
	/// </summary>
	public delegate void StateChangeEventHandler(string packageName, int userHandle, PatcherStateChangeParam patcherStateChange);

	/// <summary>
	/// Status Event Handler
	/// This event is sent out by the Patcher to give its host application various status updates about its current
	/// operation within each state.  Statuses are sent out per state to provide incremental information about the
	/// progress of each state.  Typical states are Idle, Prepare, Download, Post Process, Process, and Save.
	/// </summary>
	public delegate void StatusEventHandler(string packageName, int userHandle, PatcherStatus patcherStatus);

	/// <summary>
	/// Update Available Event Handler
	/// This event is sent out after a patcher process has finished.  It signals to the host process that an update
	/// has been made available to the patcher or not.  The event payload includes a flag to allow the host process
	/// to determine if an update is available or not.  This event is not sent until processing on all packages has
	/// finished so the host will not receive this event if a patcher process is in progress.
	/// </summary>
	public delegate void UpdateAvailableEventHandler(string packageName, int userHandle, PatcherUpdateAvailableParam updateAvailable);
	
	#endregion

	
	#region Patcher Class

	/// <summary>
	/// Patcher Class
	/// The Patcher class is the main interfacing class used to consume events and provide host application access to
	/// all patcher functions within the patcherlib dynamic library.  Various methods are exposed that allow the
	/// host application to perform specific operations including adding and removing patch packages from the patcher,
	/// getting and setting various patcher and patcher package properties, retrieving patcher state information, and
	/// other various utility functions.  Various events and their responses are wired to the host application that
	/// allow the host application to customize the presentation layer while communicating with the user and adding
	/// specific programmatic responses to each of the events.
	/// </summary>
	public class Patcher : MarshalByRefObject, IDisposable, IPatcher
	{
		#region Private Instance Fields
		
		/// <summary>
		/// Indicates whether the object has been initialized
		/// </summary>
		bool _isInitialized;

		/// <summary>
		/// Indicates whether the object has been disposed
		/// </summary>
		bool _isDisposed;

		/// <summary>
		/// Holds the callbacks that are marshaled
		/// </summary>
		private CallbackHolder _callbackHolder;

		#endregion

		#region Public Events

		/// <summary>
		/// State Change Event
		/// </summary>
		public event StateChangeEventHandler StateChange;
		
		/// <summary>
		/// Raises State Change Event
		/// </summary>
		protected void RaiseStateChange(string packageName, int userHandle, PatcherStateChangeParam patcherStateChange)
		{
			// A notice that arrives while no handler is attached is dropped. Nothing is queued for
			// a handler that subscribes later.
			if (StateChange != null)
			{
				StateChange(packageName, userHandle, patcherStateChange);
			}
		}

		/// <summary>
		/// Status Event
		/// </summary>
		public event StatusEventHandler Status;
		
		/// <summary>
		/// Raises Status Event
		/// </summary>
		protected void RaiseStatus(string packageName, int userHandle, PatcherStatus patcherStatus)
		{
			if (Status != null)
			{
				Status(packageName, userHandle, patcherStatus);
			}
		}

		/// <summary>
		/// Update Available Event
		/// </summary>
		public event UpdateAvailableEventHandler UpdateAvailable;
		
		/// <summary>
		/// Raises Update Available Event
		/// </summary>
		protected void RaiseUpdateAvailable(string packageName, int userHandle, PatcherUpdateAvailableParam updateAvailable)
		{
			if (UpdateAvailable != null)
			{
				UpdateAvailable(packageName, userHandle, updateAvailable);
			}
		}

		/// <summary>
		/// File Download Complete Event
		/// </summary>
		public event FileDownloadCompleteEventHandler FileDownloadComplete;
		
		/// <summary>
		/// Raises File Download Complete Event
		/// </summary>
		protected void RaiseFileDownloadComplete(string packageName, int userHandle, PatcherFileDownloadCompleteParam fileDownloadComplete)
		{
			if (FileDownloadComplete != null)
			{
				FileDownloadComplete(packageName, userHandle, fileDownloadComplete);
			}
		}

		/// <summary>
		/// Allow Restart Event
		/// </summary>
		public event AllowRestartEventHandler AllowRestart;
		
		/// <summary>
		/// Raises Allow Restart Event
		/// </summary>
		protected void RaiseAllowRestart(string packageName, int userHandle, out bool allowRestart)
		{
			// This false is what the native side gets when no handler is attached. Each handler
			// must assign the out value, so with handlers present the default is always
			// overwritten. With several handlers, only the last subscriber's answer goes back.
			allowRestart = false;
			
			if (AllowRestart != null)
			{
				AllowRestart(packageName, userHandle, out allowRestart);
			}
		}

		/// <summary>
		/// Perform Restart Event
		/// </summary>
		public event PerformRestartEventHandler PerformRestart;
		
		/// <summary>
		/// Raises Perform Restart Event
		/// </summary>
		protected void RaisePerformRestart(int userHandle)
		{
			if (PerformRestart != null)
			{
				PerformRestart(userHandle);
			}
		}

		/// <summary>
		/// Pre Process Event
		/// </summary>
		public event PreProcessEventHandler PreProcess;
		
		/// <summary>
		/// Raises Pre Process Event
		/// </summary>
		protected void RaisePreProcess(string packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcess)
		{
			// These values reach the native side only when nothing is subscribed: no waiting, and
			// copy and delete left to the patcher. Any handler must assign all three, so it cannot
			// leave one of them at this default.
			waitForProcess = false;
			performCopy = true;
			performDelete = true;
			
			if (PreProcess != null)
			{
				// With several subscribers, each writes the same three out variables, so only the
				// values from the last one in the invocation list are returned.
				PreProcess(packageName, userHandle, out waitForProcess, out performCopy, out performDelete, preProcess);
			}
		}

		/// <summary>
		/// Post Process Event
		/// </summary>
		public event PostProcessEventHandler PostProcess;
		
		/// <summary>
		/// Raises Post Process Event
		/// </summary>
		protected void RaisePostProcess(string packageName, int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcess)
		{
			// Without a handler the native side is told not to wait. With several handlers, the
			// last one's answer wins.
			waitForProcess = false;
			if (PostProcess != null)
			{
				PostProcess(packageName, userHandle, out waitForProcess, postProcess);
			}
		}

		/// <summary>
		/// Log Event
		/// </summary>
		public event LogEventHandler Log;
		
		/// <summary>
		/// Raises Log Event
		/// </summary>
		protected void RaiseLog(int userHandle, string time, string message)
		{
			if (Log != null)
			{
				Log(userHandle, time, message);
			}
		}

		/// <summary>
		/// Error Event
		/// </summary>
		public event ErrorEventHandler Error;
		
		/// <summary>
		/// Raises Error Event
		/// </summary>
		protected void RaiseError(int userHandle, PatcherErrorTypes error, string time, string message)
		{
			if (Error != null)
			{
				Error(userHandle, error, time, message);
			}
		}

		#endregion

		
		#region Native Callback Event Dispatchers
		
		/// <summary>
		/// Called by the native interface when a state change occurs; the state and status are passed as payloads to the event
		/// </summary>
		private void StateChangeCallback(string packageName, int userHandle, PatcherStateChangeParam patcherStateChange)
		{
			// Raise the event
			RaiseStateChange(packageName, userHandle, patcherStateChange);
		}

		/// <summary>
		/// Called by the native interface when a status occurs; the status is passed as a payload to the event
		/// </summary>
		private void StatusCallback(string packageName, int userHandle, PatcherStatus patcherStatus)
		{
			// Raise the event
			RaiseStatus(packageName, userHandle, patcherStatus);
		}

		/// <summary>
		/// Called by the native interface upon completion to determine if an update is available
		/// </summary>
		private void UpdateAvailableCallback(string packageName, int userHandle, PatcherUpdateAvailableParam updateAvailable)
		{
			// Raise the event
			RaiseUpdateAvailable(packageName, userHandle, updateAvailable);
		}

		/// <summary>
		/// Called by the native interface upon completion of the download of each file in a package
		/// </summary>
		private void FileDownloadCompleteCallback(string packageName, int userHandle, PatcherFileDownloadCompleteParam fileDownloadComplete)
		{
			// Raise the event
			RaiseFileDownloadComplete(packageName, userHandle, fileDownloadComplete);
		}

		/// <summary>
		/// Called by the native interface to allow the host process to determine if a self update restart can occur
		/// </summary>
		private void AllowRestartCallback(string packageName, int userHandle, out bool allowRestart)
		{
			// Raise the event
			RaiseAllowRestart(packageName, userHandle, out allowRestart);
		}

		/// <summary>
		/// Called by the native interface to signal to the host process that the host process should restart
		/// </summary>
		private void PerformRestartCallback(int userHandle)
		{
			// Raise the event
			RaisePerformRestart(userHandle);
		}

		/// <summary>
		/// Called by the native interface to allow the host process to perform pre processing before restarting
		/// </summary>
		private void PreProcessCallback(string packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcess)
		{
			// Raise the event
			RaisePreProcess(packageName, userHandle, out waitForProcess, out performCopy, out performDelete, preProcess);
		}

		/// <summary>
		/// Called by the native interface to allow the host process to perform post processing after restarting
		/// </summary>
		private void PostProcessCallback(string packageName, int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcess)
		{
			// Raise the event
			RaisePostProcess(packageName, userHandle, out waitForProcess, postProcess);
		}

		/// <summary>
		/// Called by the native interface when logging is activated by the patcher
		/// </summary>
		private void LogCallback(int userHandle, string time, string message)
		{
			// Raise the event
			RaiseLog(userHandle, time, message);
		}

		/// <summary>
		/// Called by the native interface when an error condition exists within the patcher
		/// </summary>
		private void ErrorCallback(int userHandle, PatcherErrorTypes error, string time, string message)
		{
			// Raise the event
			RaiseError(userHandle, error, time, message);
		}
	
		#endregion

		#region Native Method Interfaces (DLL)

		/// <summary>
		/// Strings go to the native side as ANSI text in the system code page. The bool result is
		/// read as a 4-byte Win32 BOOL, the interop default for a bool return.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_AddPackage(string PackageName, string PackageURL, string OutputPath, ref PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_RemovePackage(string PackageName);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetDefaultPatcherOptions(out PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetPatcherOptions(out PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetPatcherOptions(ref PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetDefaultPackageOptions(out PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetPackageOptions(string PackageName, out PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetPackageOptions(string PackageName, ref PatcherPackageOptions packageOptions);

		/// <summary>
		/// The active value crosses as a plain int in both directions, not as a bool.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetActive(string PackageName, out int Active);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetActive(string PackageName, int Active);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetPackageTotalFiles(string PackageName, out int TotalFiles);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetPackageFileInfoByIndex(string PackageName, int Index, out PatcherFileInfo FileInfo);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetPackageFileInfoByName(string PackageName, string FileName, out PatcherFileInfo FileInfo);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_GetUserHandle(out int UserHandle);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetUserHandle(int UserHandle);

		#endregion

		#region Native Method Interfaces

		/// <summary>
		/// These registrations take no instance or handle argument, so every Patcher in the process
		/// registers through the same entry points. The delegate passed in becomes a function
		/// pointer that stays usable only while the managed delegate is alive.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetStateChangeCallback(StateChangeEventHandler PatcherStateChange);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetStatusCallback(StatusEventHandler PatcherStatus);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetUpdateAvailableCallback(UpdateAvailableEventHandler UpdateAvailable);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetFileDownloadCompleteCallback(FileDownloadCompleteEventHandler FileDownloadComplete);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetAllowRestartCallback(AllowRestartEventHandler AllowRestart);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetPerformRestartCallback(PerformRestartEventHandler PerformRestart);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetPreProcessCallback(PreProcessEventHandler PreProcess);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetPostProcessCallback(PostProcessEventHandler PostProcess);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetLogCallback(LogEventHandler Log);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_SetErrorCallback(ErrorEventHandler Error);

		/// <summary>
		/// Options are passed by ref, so the constructor must already hold a filled PatcherOptions
		/// when it calls this.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_Init(string AppCompactName, string AppFriendlyName, string AppRegistryPath, string GlobalSettingsURL, ref PatcherOptions PatcherOptions);

		/// <summary>
		/// Reached from both Dispose and the finalizer, but only for an object whose constructor
		/// got past every callback registration.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PatcherLib_Remove();

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void PatcherLib_ProcessEvents();

		#endregion

		#region CallbackHolder Class
		
		/// <summary>
		/// Used to hold marshaled callback delegates for events
		/// </summary>
		private class CallbackHolder
		{
			/// <summary>
			/// After the constructor returns, these fields are the only managed references to the
			/// marshaled delegates. Without them the GC could collect a delegate while native code
			/// still holds its function pointer.
			/// </summary>
			private Patcher _patcher;
			private StateChangeEventHandler _stateChangeCallback;
			private StatusEventHandler _statusCallback;
			private UpdateAvailableEventHandler _updateAvailableCallback;
			private FileDownloadCompleteEventHandler _fileDownloadCompleteCallback;
			private AllowRestartEventHandler _allowRestartCallback;
			private PerformRestartEventHandler _performRestartCallback;
			private PreProcessEventHandler _preProcessCallback;
			private PostProcessEventHandler _postProcessCallback;
			private LogEventHandler _logCallback;
			private ErrorEventHandler _errorCallback;

			public CallbackHolder(Patcher patcher)
			{
				_patcher = patcher;
			}

			/// <summary>
			/// The delegate is stored before it is handed to the native side, so it is already
			/// rooted by the time the library can first call it. The same order is kept in every
			/// setter below.
			/// </summary>
			public void SetStateChangeCallback(StateChangeEventHandler stateChangeCallback)
			{
				_stateChangeCallback = stateChangeCallback;
				Patcher.PatcherLib_SetStateChangeCallback(stateChangeCallback);
			}

			public void SetStatusCallback(StatusEventHandler statusCallback)
			{
				_statusCallback = statusCallback;
				Patcher.PatcherLib_SetStatusCallback(statusCallback);
			}

			public void SetUpdateAvailableCallback(UpdateAvailableEventHandler updateAvailableCallback)
			{
				_updateAvailableCallback = updateAvailableCallback;
				Patcher.PatcherLib_SetUpdateAvailableCallback(updateAvailableCallback);
			}

			public void SetFileDownloadCompleteCallback(FileDownloadCompleteEventHandler fileDownloadCompleteCallback)
			{
				_fileDownloadCompleteCallback = fileDownloadCompleteCallback;
				Patcher.PatcherLib_SetFileDownloadCompleteCallback(fileDownloadCompleteCallback);
			}

			public void SetAllowRestartCallback(AllowRestartEventHandler allowRestartCallback)
			{
				_allowRestartCallback = allowRestartCallback;
				Patcher.PatcherLib_SetAllowRestartCallback(allowRestartCallback);
			}

			public void SetPerformRestartCallback(PerformRestartEventHandler performRestartCallback)
			{
				_performRestartCallback = performRestartCallback;
				Patcher.PatcherLib_SetPerformRestartCallback(performRestartCallback);
			}

			public void SetPreProcessCallback(PreProcessEventHandler preProcessCallback)
			{
				_preProcessCallback = preProcessCallback;
				Patcher.PatcherLib_SetPreProcessCallback(preProcessCallback);
			}

			public void SetPostProcessCallback(PostProcessEventHandler postProcessCallback)
			{
				_postProcessCallback = postProcessCallback;
				Patcher.PatcherLib_SetPostProcessCallback(postProcessCallback);
			}

			public void SetLogCallback(LogEventHandler logCallback)
			{
				_logCallback = logCallback;
				Patcher.PatcherLib_SetLogCallback(logCallback);
			}

			public void SetErrorCallback(ErrorEventHandler errorCallback)
			{
				_errorCallback = errorCallback;
				Patcher.PatcherLib_SetErrorCallback(errorCallback);
			}
		}
		
		#endregion

		#region Constructors

		/// <summary>
		/// Patcher Class Constructor
		/// </summary>
		public Patcher(string appCompactName, string appFriendlyName, string appRegistryPath, string globalSettingsURL)
		{
			// Get the default options
			PatcherOptions patcherOptions;
			// The order matters here. Defaults must exist before Init, which takes them by ref.
			// Init runs before any callback is registered. _isInitialized is set last, so if
			// anything throws partway, Dispose and the finalizer skip PatcherLib_Remove.
			GetDefaultPatcherOptions (out patcherOptions);

			// Initialize the patcher with the original default values
			if (!PatcherLib_Init(appCompactName, appFriendlyName, appRegistryPath, globalSettingsURL, ref patcherOptions))
			{
				throw new InvalidOperationException("Unable to initialize the patcher library.");
			}

			// Set up the callbacks
			_callbackHolder = new CallbackHolder(this);
			// Each delegate is bound to this instance and is reachable only through it. The host
			// must therefore keep the Patcher referenced for as long as native callbacks may fire.
			_callbackHolder.SetStateChangeCallback(new StateChangeEventHandler(StateChangeCallback));
			_callbackHolder.SetStatusCallback(new StatusEventHandler(StatusCallback));
			_callbackHolder.SetUpdateAvailableCallback(new UpdateAvailableEventHandler(UpdateAvailableCallback));
			_callbackHolder.SetFileDownloadCompleteCallback(new FileDownloadCompleteEventHandler(FileDownloadCompleteCallback));
			_callbackHolder.SetAllowRestartCallback(new AllowRestartEventHandler(AllowRestartCallback));
			_callbackHolder.SetPerformRestartCallback(new PerformRestartEventHandler(PerformRestartCallback));
			_callbackHolder.SetPreProcessCallback(new PreProcessEventHandler(PreProcessCallback));
			_callbackHolder.SetPostProcessCallback(new PostProcessEventHandler(PostProcessCallback));
			_callbackHolder.SetLogCallback(new LogEventHandler(LogCallback));
			_callbackHolder.SetErrorCallback(new ErrorEventHandler(ErrorCallback));

			// Indicate that the object has been initialized.
			_isInitialized = true;
		}
		
		#endregion
		
		#region Public Methods

		/// <summary>
		/// Adds a package to the patcher configuration; name, url of the package folder, where to place the downloaded files
		/// </summary>
		public bool AddPackage(string packageName, string packageURL, string outputPath)
		{
			// Get the default options
			PatcherPackageOptions packageOptions;
			// This overload differs from AddPackageOptions only in using the library's default
			// package options.
			GetDefaultPackageOptions(out packageOptions);

			// Call the wrapper with the generated options
			return PatcherLib_AddPackage(packageName, packageURL, outputPath, ref packageOptions);
		}
		
		/// <summary>
		/// Adds a package to the patcher configuration; name, url of the package folder, where to place the downloaded files,
		/// and specific package properties.
		/// </summary>
		public bool AddPackageOptions(string packageName, string packageURL, string outputPath, PatcherPackageOptions packageOptions)
		{
			// Call the wrapper passing the package options down
			return PatcherLib_AddPackage(packageName, packageURL, outputPath, ref packageOptions);
		}
		
		/// <summary>
		/// Removes a package from the patcher configuration
		/// </summary>
		public bool RemovePackage(string packageName)
		{
			// Call the wrapper
			return PatcherLib_RemovePackage(packageName);
		}
		
		/// <summary>
		/// Gets the default patcher options from the patcherlib
		/// </summary>
		public bool GetDefaultPatcherOptions(out PatcherOptions patcherOptions)
		{
			// Call the wrapper
			return PatcherLib_GetDefaultPatcherOptions(out patcherOptions);
		}
		
		/// <summary>
		/// Gets the current patcher options from the patcherlib
		/// </summary>
		public bool GetPatcherOptions(out PatcherOptions patcherOptions)
		{
			// Call the wrapper
			return PatcherLib_GetPatcherOptions(out patcherOptions);
		}
		
		/// <summary>
		/// Sets the current patcher options for the patcherlib
		/// </summary>
		public bool SetPatcherOptions(PatcherOptions patcherOptions)
		{
			// Call the wrapper
			return PatcherLib_SetPatcherOptions(ref patcherOptions);
		}
		
		/// <summary>
		/// Gets the default package options from the patcherlib
		/// </summary>
		public bool GetDefaultPackageOptions(out PatcherPackageOptions packageOptions)
		{
			// Call the wrapper
			return PatcherLib_GetDefaultPackageOptions(out packageOptions);
		}
		
		/// <summary>
		/// Gets the current options for a specific package from the patcherlib
		/// </summary>
		public bool GetPackageOptions(string packageName, out PatcherPackageOptions packageOptions)
		{
			// Call the wrapper
			return PatcherLib_GetPackageOptions(packageName, out packageOptions);
		}
		
		/// <summary>
		/// Sets the current options for a specific package from the patcherlib
		/// </summary>
		public bool SetPackageOptions(string packageName, PatcherPackageOptions packageOptions)
		{
			// Call the wrapper
			return PatcherLib_SetPackageOptions(packageName, ref packageOptions);
		}

		/// <summary>
		/// Gets the active value for a specific package
		/// </summary>
		public bool GetActive(string packageName, out int active)
		{
			// Call the wrapper
			return PatcherLib_GetActive(packageName, out active);
		}
		
		/// <summary>
		/// Sets the active value for a specific package
		/// </summary>
		public bool SetActive(string packageName, int active)
		{
			// Call the wrapper
			return PatcherLib_SetActive(packageName, active);
		}
		
		/// <summary>
		/// Gets the total file count for a specific package
		/// </summary>
		public bool GetPackageTotalFiles(string packageName, out int totalFiles)
		{
			// Call the wrapper
			return PatcherLib_GetPackageTotalFiles(packageName, out totalFiles);
		}
		
		/// <summary>
		/// Gets the file information by index for the specific package
		/// </summary>
		public bool GetPackageFileInfoByIndex(string packageName, int index, out PatcherFileInfo fileInfo)
		{
			// Call the wrapper
			return PatcherLib_GetPackageFileInfoByIndex(packageName, index, out fileInfo);
		}
		
		/// <summary>
		/// Gets the file information by name for the specific package
		/// </summary>
		public bool GetPackageFileInfoByName(string packageName, string fileName, out PatcherFileInfo fileInfo)
		{
			// Call the wrapper
			return PatcherLib_GetPackageFileInfoByName(packageName, fileName, out fileInfo);
		}
		
		/// <summary>
		/// Gets the user handle
		/// </summary>
		public bool GetUserHandle(out int userHandle)
		{
			// Call the wrapper
			return PatcherLib_GetUserHandle(out userHandle);
		}
		
		/// <summary>
		/// Sets the user handle
		/// </summary>
		public bool SetUserHandle(int userHandle)
		{
			// Call the wrapper
			return PatcherLib_SetUserHandle(userHandle);
		}
		
		/// <summary>
		/// Signals to the patcher library that you are ready for any pending patcher event notifications to be passed
		/// to your application.  This method needs to be called on a regular basis depending on the needs of your
		/// application and the frequency in which you would like to provide state, status, and thread update
		/// information back to the user.
		/// </summary>
		public void ProcessEvents()
		{
			// Nothing in this class moves callbacks to another thread. Handlers run on whichever
			// thread the native library invokes them from.
			PatcherLib_ProcessEvents();
		}
		
		#endregion
		

		#region Finalization
		/// <summary>
		/// Finalizer. To be used only when a subclass of this class overides the Dispose() method
		/// and doesn't implement the Dispose pattern correctly.
		/// @see Dispose()
		/// </summary>
		~Patcher()
		{
			// Dispose(bool) does not branch on disposing, so the finalizer also calls
			// PatcherLib_Remove if Dispose was never called.
			Dispose(false);
		}
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Dispose Method
		/// </summary>
		public void Dispose()
		{
			// Finalization is not suppressed, so the finalizer still runs later. It returns at the
			// _isDisposed check.
			Dispose(true);
		}

		/// <summary>
		/// Virtual Dispose Method
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls return here, so PatcherLib_Remove runs at most once per instance.
			if (_isDisposed)
			{
				return;
			}

			if (_isInitialized)
			{
				// Native teardown comes before the holder is dropped. This keeps the callback
				// delegates reachable for any notice delivered before the removal completes.
				PatcherLib_Remove();
				_callbackHolder = null;
				_isInitialized = false;
			}

			// This is also set when construction never finished, so a half-built object is marked
			// disposed without any native call.
			_isDisposed = true;
		}
		#endregion
	}
	
	#endregion
}
