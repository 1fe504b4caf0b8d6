/*
 * A ListViewModel that can supply a GridView for its list view through a CreateGridView factory.
 * Each GridView the factory produces gets a new GridViewSettings as its honorary view model. That
 * settings object is owned by this model and named from SettingName, so the column settings are
 * grouped under this list. Changes to CreateGridView, SettingName and the inherited ListView
 * property all route to OnCreateGridViewChanged, which initialises a fresh grid view.
 */
using XAMLUtilities.Attributes;
using XAMLUtilities.Controls;
using System;
using System.Collections;
using System.Windows.Controls;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{

	public class GridViewModel : ListViewModel, 
		Interfaces.ISettingsObject
	{
		/// <summary>
		/// Adds a CallOnChangedMethod entry to the inherited ListView property for this type only,
		/// so setting ListView also runs OnCreateGridViewChanged.
		/// </summary>
		static GridViewModel()
		{
			ListViewModel.ListViewProperty.AddPropertyStores(typeof(GridViewModel), new PropertyStorageAttribute[] { new CallOnChangedMethodAttribute() { MethodName = "OnCreateGridViewChanged" } });
		}
		public GridViewModel()
			: base(null, null)
		{
		}
		public GridViewModel(string name)
			: base(name)
		{
		}
		public GridViewModel(string name, IEnumerable list)
			: base(name, list)
		{
		}
		public GridViewModel(IEnumerable items)
			: base(items)
		{
		}

		private Func<GridView> _CreateGridView;
		[CallOnChangedMethod]
		public Func<GridView> CreateGridView
		{
			get { return CreateGridViewProperty.GetPropertyValue(this, ref _CreateGridView); }
			set { CreateGridViewProperty.UpdatePropertyValue(this, ref _CreateGridView, value); }
		}
		public static PropertyUpdatePropertyData CreateGridViewProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewModel), "CreateGridView");
		/// <summary>
		/// Does nothing until the list view is initialised and a factory is set. Each call builds a
		/// new GridView with new settings.
		/// </summary>
		protected void OnCreateGridViewChanged()
		{
			if (ListViewInitialized && CreateGridView != null)
				SortableListViewResources.InitializeView(GetGridView(), ListView);
		}

		/// <summary>
		/// Each read that finds a ListView, while a factory is set, assigns it a newly created
		/// GridView.
		/// </summary>
		public override System.Windows.Controls.ItemsControl View
		{
			get
			{
				System.Windows.Controls.ItemsControl result = base.View;
				System.Windows.Controls.ListView lv = result as System.Windows.Controls.ListView;
				if (lv != null)
				{
					if (CreateGridView != null)
						lv.View = GetGridView();
				}
				return result;
			}
		}
		/// <summary>
		/// Callers check that CreateGridView is non-null before calling. For example, a SettingName
		/// of "Orders" names the settings "Orders.Columns".
		/// </summary>
		private GridView GetGridView()
		{
			GridView result = CreateGridView();
			ViewModel.SetHonoraryViewModel(result, new GridViewSettings()
			{
				Owner = this,
				SettingName = string.Format("{0}.Columns", SettingName)
			});
			return result;
		}

		private string _SettingName;
		[CallOnChangedMethod(MethodName = "OnCreateGridViewChanged")]
		public string SettingName 
		{
			get { return SettingNameProperty.GetPropertyValue(this, ref _SettingName); }
			set { SettingNameProperty.UpdatePropertyValue(this, ref _SettingName, value); }
		}
		public static PropertyUpdatePropertyData SettingNameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewModel), "SettingName");

	}
}
