/*
 * WPF Application base that adds change notification, style dictionaries, single-instance
 * enforcement, a splash screen and a memory readout. Change notification goes through a
 * NotifyPropertyChangedBase built in the constructor, and PropertyChanged subscriptions are
 * forwarded to it. At startup every style entry adds its resources, and the entry matching
 * DefaultStyleID is merged into the application resources. After that, if the single-instance
 * mutex exists and cannot be taken at once, the message is shown and the application shuts down
 * before any splash screen appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using Attributes=XAMLUtilities.Attributes;
using Commands=XAMLUtilities.Commands;
using Converters=XAMLUtilities.Converters;
using GeneralHelpers=XAMLUtilities.GeneralHelpers;
using OwnedObjects=XAMLUtilities.OwnedObjects;
using ResourceKeys=XAMLUtilities.ResourceKeys;
using Selectors=XAMLUtilities.Selectors;
using State=XAMLUtilities.State;
using UIHelpers=XAMLUtilities.UIHelpers;
using ViewModel=XAMLUtilities.ViewModel;

namespace XAMLUtilities.Controls {
public class ApplicationBase:Application,IHasDataSource,INotifyPropertyChanged {
private NotifyPropertyChangedBase dataSource;

public ApplicationBase() {
// The store is created first because PropertyChanged subscriptions are forwarded to it; the style
// ID then defaults to "Default" and the templates folder to "Templates".
dataSource = new NotifyPropertyChangedBase(this);
DefaultStyleID="Default";
TemplatesDirectory="Templates";
}

private string _SplashScreenImage;
public static PropertyUpdatePropertyData SplashScreenImageProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"SplashScreenImage");
public string SplashScreenImage {
get { return SplashScreenImageProperty.GetPropertyValue<String>(this,ref _SplashScreenImage); }
set { SplashScreenImageProperty.UpdatePropertyValue<String>(this,ref _SplashScreenImage, value); }
}

private System.Threading.Mutex _SingleInstanceMutex;
public static PropertyUpdatePropertyData SingleInstanceMutexProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"SingleInstanceMutex");
/// <summary>
/// Filled by UpdateSingleInstanceMutex, and SingleInstanceApplicationIdentifier is marked as a
/// property this one depends on.
/// </summary>
[Attributes.CallUpdateMethod]
public System.Threading.Mutex SingleInstanceMutex {
get { return SingleInstanceMutexProperty.GetPropertyValue<System.Threading.Mutex>(this,ref _SingleInstanceMutex); }
set { SingleInstanceMutexProperty.UpdatePropertyValue<System.Threading.Mutex>(this,ref _SingleInstanceMutex, value); }
}
protected void UpdateSingleInstanceMutex()
{
// Creates a named system mutex and asks for initial ownership. That ownership is granted only if
// this call creates the mutex, so a second process opening the same name does not own it.
SingleInstanceMutex=new System.Threading.Mutex(true,SingleInstanceApplicationIdentifier);
}

protected override void OnStartup(StartupEventArgs e) {
base.OnStartup(e);
// Every entry adds its resources, not only the default one.
foreach (var sl in StyleEntries) {
sl.AddResourcesToOwner();
}
if (DefaultStyleID!=null) {
var sl=StyleEntries.FindByID(DefaultStyleID);
if (sl!=null)
Resources.MergedDictionaries.Add(sl.Dictionary);
}
// WaitOne(0) does not block. The first instance already owns the mutex, so the call succeeds as a
// repeat acquire. A later instance gets false because another process holds it.
if (SingleInstanceMutex!=null && !SingleInstanceMutex.WaitOne(0)) {
SingleInstanceMutex.Close();
if (SingleInstanceMessage!=null) { 
var r=MessageBox.Show(SingleInstanceMessage,"Already running");
Console.WriteLine(r);
}
// Returning right after Shutdown keeps the splash screen from being shown for an instance that is
// closing.
this.Shutdown();
return;
}
if (this.SplashScreenImage!=null) {
var ss=new SplashScreen(this.SplashScreenImage);
// Show(true) closes the splash screen automatically once the application has loaded.
ss.Show(true);
}
}

private string _SingleInstanceApplicationIdentifier;
public static PropertyUpdatePropertyData SingleInstanceApplicationIdentifierProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"SingleInstanceApplicationIdentifier");
[Attributes.DependentProperty("SingleInstanceMutex")]
public string SingleInstanceApplicationIdentifier {
get { return SingleInstanceApplicationIdentifierProperty.GetPropertyValue<String>(this,ref _SingleInstanceApplicationIdentifier); }
set { SingleInstanceApplicationIdentifierProperty.UpdatePropertyValue<String>(this,ref _SingleInstanceApplicationIdentifier, value); }
}

private string _SingleInstanceMessage;
public static PropertyUpdatePropertyData SingleInstanceMessageProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"SingleInstanceMessage");
public string SingleInstanceMessage {
get { return SingleInstanceMessageProperty.GetPropertyValue<String>(this,ref _SingleInstanceMessage); }
set { SingleInstanceMessageProperty.UpdatePropertyValue<String>(this,ref _SingleInstanceMessage, value); }
}

/// <summary>
/// Explicit implementations hand out the inner store, so listeners attach to dataSource rather than
/// to the Application object.
/// </summary>
IDataSource IHasDataSource.PropertyChangedStore {get { return dataSource; }}
event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
add { this.dataSource.PropertyChanged+=value; }
remove { this.dataSource.PropertyChanged-=value; }
}

private string _TemplatesDirectory;
public static PropertyUpdatePropertyData TemplatesDirectoryProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"TemplatesDirectory");
public String TemplatesDirectory {
get { return TemplatesDirectoryProperty.GetPropertyValue<String>(this,ref _TemplatesDirectory); }
set { TemplatesDirectoryProperty.UpdatePropertyValue<String>(this,ref _TemplatesDirectory, value); }
}

private string _DefaultStyleID;
public static PropertyUpdatePropertyData DefaultStyleIDProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"DefaultStyleID");
public String DefaultStyleID {
get { return DefaultStyleIDProperty.GetPropertyValue<String>(this,ref _DefaultStyleID); }
set { DefaultStyleIDProperty.UpdatePropertyValue<String>(this,ref _DefaultStyleID, value); }
}

private IndexedObservableList<OwnedObjects.StyleEntry> _StyleEntries;
public static PropertyUpdatePropertyData StyleEntriesProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"StyleEntries");
[Attributes.Lazy]
[Attributes.OwnedList]
public IndexedObservableList<OwnedObjects.StyleEntry> StyleEntries {
get { return StyleEntriesProperty.GetPropertyValue<IndexedObservableList<OwnedObjects.StyleEntry>>(this,ref _StyleEntries); }
set { StyleEntriesProperty.UpdatePropertyValue<IndexedObservableList<OwnedObjects.StyleEntry>>(this,ref _StyleEntries, value); }
}

private bool _TrackMemoryUsage;
public static PropertyUpdatePropertyData TrackMemoryUsageProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplicationBase),"TrackMemoryUsage");
[Attributes.CallOnChangedMethod]
public bool TrackMemoryUsage {
get { return TrackMemoryUsageProperty.GetPropertyValue<bool>(this,ref _TrackMemoryUsage); }
set { TrackMemoryUsageProperty.UpdatePropertyValue<bool>(this,ref _TrackMemoryUsage, value); }
}

private System.Windows.Threading.DispatcherTimer timer;
/// <summary>
/// Turning tracking on starts a one-second background timer. Each tick writes
/// GC.GetTotalMemory(true) into the main window title with group separators, so 12345678 shows as
/// "12,345,678". That call forces a collection on every tick. Turning tracking off stops the timer
/// and drops it.
/// </summary>
protected void OnTrackMemoryUsageChanged()
{
if (TrackMemoryUsage && timer==null) {
// The timer is tied to the dispatcher of the thread that enabled tracking, and that lets the tick
// set MainWindow.Title.
timer = new DispatcherTimer(TimeSpan.FromSeconds(1),DispatcherPriority.Background,(a,b)=>{
MainWindow.Title=GC.GetTotalMemory(true).ToString("#,#");
},Dispatcher.CurrentDispatcher);
timer.Start();
}
else
{ timer.Stop(); timer=null; }
}
}
}
