/*
 * Editable view that returns a group of fields as its editable components and shows them in a list
 * whose items panel can be set.
 */
using System.Collections.Generic;
using XAMLUtilities.Editing;
using System.ComponentModel;
using System.Collections;
using XAMLUtilities.NotificationProperties;
using System.Windows.Controls;

namespace XAMLUtilities.EditableViews
{
	public class GroupEditView : EditableViewModel
	{
		IEnumerable<object> itemFields;

		/// <summary>
		/// ItemFields starts as an empty ObservableList, so CreateEditableComponents returns an
		/// empty sequence rather than null until items are added or the list is replaced.
		/// </summary>
		public GroupEditView(INotifyPropertyChanged model) : base(model) 
		{
			ItemFields = new ObservableList<object>();
		}

		public IEnumerable<object> ItemFields
		{
			get { return itemFields; }
			set { this.UpdatePropertyValue("ItemFields", ref itemFields, value); }
		}

		public static PropertyUpdatePropertyData ItemsPanelProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GroupEditView), "ItemsPanel");
		ItemsPanelTemplate _ItemsPanel;
		public ItemsPanelTemplate ItemsPanel { get { return ItemsPanelProperty.GetPropertyValue(this, ref _ItemsPanel); } set { ItemsPanelProperty.UpdatePropertyValue(this, ref _ItemsPanel, value); } }

		public override object EditableView
		{
			get
			{
				// The base view is taken as a ListViewModel and given the current ItemsPanel on
				// every read, so a changed ItemsPanel shows the next time EditableView is read.
				XAMLUtilities.ViewModel.ListViewModel listViewModel = base.EditableView as ViewModel.ListViewModel;
				listViewModel.ItemsPanel = ItemsPanel;
				return listViewModel;
			}
		}

		protected override IEnumerable<object> CreateEditableComponents()
		{
			return ItemFields;
		}
	}
}
