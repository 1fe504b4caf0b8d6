/*
 * Runs an action while the main window shows a wait cursor and the shared Instance reports
 * Working, so UI can show a busy state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.GeneralHelpers
{
	public class SlowOperationHelper : NotifyPropertyChangedBase
	{
		public static readonly SlowOperationHelper Instance = new SlowOperationHelper ();
		
		public static PropertyUpdatePropertyData WorkingProperty = PropertyUpdateData.GetPropertyUpdateData (typeof(SlowOperationHelper), "Working");
		bool _Working = false;
		public bool Working
		{
			get {return WorkingProperty.GetPropertyValue (this, ref _Working);}
			private set {WorkingProperty.UpdatePropertyValue (this, ref _Working, value);}
		}
		
		private SlowOperationHelper ()
		{
			
		}
		
		public void DoPossiblySlowAction (string description, Action action)
		{
			// The previous cursor is saved so it can be put back rather than reset to the default.
			var cursor = Application.Current.MainWindow.Cursor;
			
			Application.Current.MainWindow.Cursor = Cursors.Wait;
			
			Working = true;
			
			try
			{
				action();
			}
			finally
			{
				Application.Current.MainWindow.Cursor = cursor;

				Working = false;
			}
		}
	}
}
