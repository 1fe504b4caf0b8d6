/*
 * Tracks the columns of a GridView and the order in which they are shown. On attach, it creates
 * one GridViewColumnSettings per column, records each column's starting index, and subscribes to
 * the GridView's column collection. Every change to that collection rewrites Order as the
 * space-separated starting indices. Setting Order rebuilds the column collection from those
 * indices on the dispatcher, and updatingOrder stops the rebuild from rewriting Order.
 */
using System;
using System.Linq;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using System.Windows.Controls;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
	public class GridViewSettings : ViewModelBase<GridView, GridViewModel>, Interfaces.ISettingsObject
	{

		[System.Xml.Serialization.XmlIgnore]
		public string SettingName
		{
			// Needs a non-null Owner. Assigned values are discarded, because the name is always
			// derived from the owner.
			get { return Owner.SettingName + ".Columns"; }
			set { }
		}

		private NotificationProperties.ObservableList<GridViewColumnSettings> _Columns;
		[OwnedList, Lazy]
		public NotificationProperties.ObservableList<GridViewColumnSettings> Columns
		{
			get { return ColumnsProperty.GetPropertyValue(this, ref _Columns); }
			set { ColumnsProperty.UpdatePropertyValue(this, ref _Columns, value); }
		}
		public static PropertyUpdatePropertyData ColumnsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewSettings), "Columns");

		private string _Order;
		[SettingProperty, CallUpdateMethod, CallOnChangedMethod]
		public string Order
		{
			get { return OrderProperty.GetPropertyValue(this, ref _Order); }
			set { OrderProperty.UpdatePropertyValue(this, ref _Order, value); }
		}
		public static PropertyUpdatePropertyData OrderProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewSettings), "Order");

		private bool updatingOrder = false;
		/// <summary>
		/// Example: an Order of "2 0 1" puts back Columns[2].Model, Columns[0].Model and
		/// Columns[1].Model in that order. Columns keeps the original positions, so each index
		/// refers to its starting slot. The flag is raised before the work is queued and is lowered
		/// in finally once the rebuild has run.
		/// </summary>
		protected void OnOrderChanged()
		{
			updatingOrder = true;
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					Model.Columns.Clear();
					Model.Columns.AddRange(from s in Order.Split(' ') let i = s.TryParseInt32Invariant() select Columns[i].Model);
				}
				finally
				{
					updatingOrder = false;
				}
			}));
		}
		protected void UpdateOrder()
		{
			Order = Order;
		}

		/// <summary>
		/// Column settings are numbered by position, so with "Orders.Columns" as the name, column 0
		/// is "Orders.Columns.0". Order is invalidated only after Columns is filled, and the
		/// collection handler is added last.
		/// </summary>
		protected override void AttachToModel()
		{
			base.AttachToModel();
			Columns.Clear();
			Columns.AddRange(
				Model.Columns.Select((gvc, i) =>
				{
					var settings = new GridViewColumnSettings()
					{
						OriginalPosition = i,
						SettingName = string.Format("{0}.{1}", SettingName, i),
						Owner = this
					};
					ViewModel.SetHonoraryViewModel(gvc, settings);
					return settings;
				}));
			OrderProperty.InvalidateProperty(this);
			Model.Columns.CollectionChanged += Columns_CollectionChanged;
		}
		/// <summary>
		/// Example: moving the third of three columns to the front yields "2 0 1". Each column's
		/// honorary view model must be a GridViewColumnSettings.
		/// </summary>
		private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (!updatingOrder)
				Order = string.Join(" ", Model.Columns.Select(gvc => ((GridViewColumnSettings)ViewModel.GetHonoraryViewModel(gvc)).OriginalPosition.ToString()).ToArray());
		}

		/// <summary>
		/// Setting Model to null on each column settings object runs that column's own detach.
		/// </summary>
		protected override void DetachFromModel(System.Windows.Controls.GridView oldValue)
		{
			foreach (var column in Columns)
				column.Model = null;
			oldValue.Columns.CollectionChanged -= Columns_CollectionChanged;
		}
	}
}
