/*
 * Holds a pair of column view models, FirstColumn and SecondColumn, whose values are read and
 * written through static PropertyUpdatePropertyData descriptors. Assigning SettingName stores the
 * name and pushes a derived name down to both columns, so each column's settings are keyed under
 * this object's name.
 */
using System.Windows;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
	public class GridSplitterView : ViewModelBase, 
		Interfaces.ISettingsObject
	{
		private GridColumnView _FirstColumn;
		[Lazy, OwnedObject, NameObject]
		public GridColumnView FirstColumn
		{
			get { return FirstColumnProperty.GetPropertyValue(this, ref _FirstColumn); }
			set { FirstColumnProperty.UpdatePropertyValue(this, ref _FirstColumn, value); }
		}
		public static PropertyUpdatePropertyData FirstColumnProperty =
			PropertyUpdateData.GetPropertyUpdateData(typeof(GridSplitterView), "FirstColumn");

		private GridColumnView _SecondColumn;
		[Lazy, OwnedObject, NameObject]
		public GridColumnView SecondColumn
		{
			get { return SecondColumnProperty.GetPropertyValue(this, ref _SecondColumn); }
			set { SecondColumnProperty.UpdatePropertyValue(this, ref _SecondColumn, value); }
		}
		public static PropertyUpdatePropertyData SecondColumnProperty =
			PropertyUpdateData.GetPropertyUpdateData(typeof(GridSplitterView), "SecondColumn");

		private string settingName;
		public string SettingName
		{
			get { return settingName; }
			set
			{
				settingName = value;
				// For example, a SettingName of "Main" gives "Main.FirstColumn" and
				// "Main.SecondColumn". Both names are rebuilt on every assignment, and they are
				// built by reading each column through its getter.
				FirstColumn.SettingName = string.Format("{0}.{1}", value, "FirstColumn");
				SecondColumn.SettingName = string.Format("{0}.{1}", value, "SecondColumn");
			}
		}
	}
}
