/*
 * Mirrors a GridViewColumn's width and sort direction as setting properties. AttachToModel makes
 * three hookups on the column: it binds the column's Width to this object's Width, listens for
 * ActualWidth changes, and watches the column's sort direction through an attached BindableValue.
 * DetachFromModel undoes all three. Values flow both ways. Column changes are copied into Width
 * and SortDirection. OnWidthChanged writes a stored width back to the column, and
 * OnSortDirectionChanged sorts the owning list view by this column.
 */
using System;
using System.ComponentModel;
using XAMLUtilities.Attributes;
using XAMLUtilities.WeakReferenceUtilities;
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.Controls;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.ViewModel
{
	public class GridViewColumnSettings : ViewModelBase<GridViewColumn, GridViewSettings>, Interfaces.ISettingsObject
	{
		private double? _Width;
		[SettingProperty, CallUpdateMethod, CallOnChangedMethod, System.Xml.Serialization.XmlAttribute]
		public double? Width
		{
			get { return WidthProperty.GetPropertyValue(this, ref _Width); }
			set { WidthProperty.UpdatePropertyValue(this, ref _Width, value); }
		}

		public static PropertyUpdatePropertyData WidthProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewColumnSettings), "Width");

		/// <summary>
		/// Assigns Width to itself so the current value passes through the setter again.
		/// </summary>
		protected void UpdateWidth()
		{
			Width = Width;
		}

		/// <summary>
		/// A null Width leaves the column's width as it is. Only a stored value is written to the
		/// model.
		/// </summary>
		protected void OnWidthChanged()
		{
			if (Width != null)
				Model.Width = Width.Value;
		}

		/// <summary>
		/// Holds the BindableValue that EnableBoundPropertyChanged uses to observe the column's
		/// SortableListViewResources.SortDirectionProperty. It is registered with no change
		/// callback of its own.
		/// </summary>
		public static readonly System.Windows.DependencyProperty BindableSortDirectionValueProperty =
		  System.Windows.DependencyProperty.RegisterAttached(
		  "BindableSortDirectionValue",
		  typeof(BindableValue),
		  typeof(GridViewColumnSettings),
		  new UIPropertyMetadata((PropertyChangedCallback)null));
		public static BindableValue GetBindableSortDirectionValue(DependencyObject obj)
		{
			return (BindableValue)obj.GetValue(BindableSortDirectionValueProperty);
		}

		public static void SetBindableSortDirectionValue(DependencyObject obj, BindableValue value)
		{
			obj.SetValue(BindableSortDirectionValueProperty, value);
		}

		private ListSortDirection? _SortDirection;
		[SettingProperty, CallUpdateMethod, CallOnChangedMethod, System.Xml.Serialization.XmlAttribute]
		public ListSortDirection? SortDirection
		{
			get { return SortDirectionProperty.GetPropertyValue(this, ref _SortDirection); }
			set { SortDirectionProperty.UpdatePropertyValue(this, ref _SortDirection, value); }
		}
		public static PropertyUpdatePropertyData SortDirectionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewColumnSettings), "SortDirection");

		protected void UpdateSortDirection()
		{
			SortDirection = SortDirection;
		}

		/// <summary>
		/// Sorts only when there is an owner and the column's current direction differs from the
		/// stored one. A direction that arrives from the column through SortDirectionChanged
		/// already matches, so it does not sort again. A null SortDirection never clears sorting.
		/// Owner.Owner reaches the GridViewModel that holds the ListView.
		/// </summary>
		protected void OnSortDirectionChanged()
		{
			if (Owner != null)
			{
				var resource = SortableListViewResources.GetSortDirection(Model);
				if (resource != SortDirection)
				{
					if (SortDirection != null)
						SortableListViewResources.SortByColumn(Owner.Model, Owner.Owner.ListView, Model, SortDirection);
				}
			}
		}
		/// <summary>
		/// Index of the column within the GridView at the time GridViewSettings attached. It
		/// becomes this column's entry in the Order string.
		/// </summary>
		private int _OriginalPosition;
		public int OriginalPosition
		{
			get { return OriginalPositionProperty.GetPropertyValue(this, ref _OriginalPosition); }
			set { OriginalPositionProperty.UpdatePropertyValue(this, ref _OriginalPosition, value); }
		}
		public static PropertyUpdatePropertyData OriginalPositionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridViewColumnSettings), "OriginalPosition");

		[System.Xml.Serialization.XmlIgnore]
		public string SettingName { get; set; }

		/// <summary>
		/// The binding takes this object as its source with path "Width", so the column width
		/// follows the stored setting. SortDirection is invalidated only after the model is set.
		/// The event key pairs this object with the column, so DetachFromModel can rebuild an equal
		/// key to remove the listener.
		/// </summary>
		protected override void AttachToModel()
		{
			base.AttachToModel();
			System.Windows.Data.BindingOperations.SetBinding(Model, GridViewColumn.WidthProperty, new System.Windows.Data.Binding("Width") { Source = this });
			SortDirectionProperty.InvalidateProperty(this);
			BindableValue.EnableBoundPropertyChanged(Model, true, SortableListViewResources.SortDirectionProperty, BindableSortDirectionValueProperty, SortDirectionChanged);
			WeakEventHelpers.AddPropertyChangedListener(Model, new GeneralHelpers.EventKey(false, new object[] { this, Model }), "ActualWidth", new EventListenerHandler<PropertyChangedEventArgs>(ActualWidthChanged));
		}
		/// <summary>
		/// Copies the rendered width into Width, so a resize made by the user becomes the stored
		/// setting.
		/// </summary>
		protected void ActualWidthChanged(object sender, GeneralHelpers.EventKey key, EventArgs e)
		{
			Width = Model.ActualWidth;
		}

		protected void SortDirectionChanged(object sender, EventArgs e)
		{
			SortDirection = SortableListViewResources.GetSortDirection(Model);
		}

		/// <summary>
		/// Clears the binding, removes the listener using an equal key, and disables the sort hook,
		/// all on oldValue. Base detach runs last.
		/// </summary>
		protected override void DetachFromModel(System.Windows.Controls.GridViewColumn oldValue)
		{
			System.Windows.Data.BindingOperations.ClearBinding(oldValue, GridViewColumn.WidthProperty);
			WeakEventHelpers.RemovePropertyChangedListener(oldValue, new GeneralHelpers.EventKey(false, new object[] { this, oldValue }), "ActualWidth");
			BindableValue.EnableBoundPropertyChanged(oldValue, false, SortableListViewResources.SortDirectionProperty, BindableSortDirectionValueProperty, SortDirectionChanged);
			base.DetachFromModel(oldValue);
		}

		public GridViewColumnSettings()
		{
		}
	}
}
