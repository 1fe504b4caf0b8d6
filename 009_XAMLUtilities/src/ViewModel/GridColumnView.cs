/*
 * Keeps a text description of a grid row height or column width in step with a RowDefinition or
 * ColumnDefinition. Attaching to a model picks HeightProperty for rows and WidthProperty for other
 * definitions, stores it in SignificantProperty, and starts listening for changes to that
 * property. When the description changes, it is parsed into a GridLength and written to the model.
 * When the model's length changes, ValueChanged formats it back into the description.
 * DetachFromModel removes the listeners that AttachPosition adds, and a new non-null data context
 * on the definition refreshes the description.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.Controls;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
    public class GridColumnView : ViewModelBase<DefinitionBase>, ISettingsObject
    {
        /// <summary>
        /// Parses and formats lengths with the invariant culture, so text such as "Auto", "*", "2*"
        /// or "120" reads and writes the same way under every locale.
        /// </summary>
        GridLengthConverter converter = new GridLengthConverter();

        public static PropertyUpdatePropertyData SettingNameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridColumnView), "SettingName");
        private string _SettingName;
        [DependentProperty("PositionDescription")]
        public string SettingName
        {
            get { return SettingNameProperty.GetPropertyValue(this, ref _SettingName); }
            set { SettingNameProperty.UpdatePropertyValue(this, ref _SettingName, value); }
        }
        public static PropertyUpdatePropertyData SignificantPropertyProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridColumnView), "SignificantProperty");
        private DependencyProperty _SignificantProperty;
        public DependencyProperty SignificantProperty
        {
            get { return SignificantPropertyProperty.GetPropertyValue(this, ref _SignificantProperty); }
            set { SignificantPropertyProperty.UpdatePropertyValue(this, ref _SignificantProperty, value); }
        }
        public static readonly DependencyProperty BindableSignificantPropertyValueProperty =
            DependencyProperty.RegisterAttached("BindableSignificantPropertyValue", typeof(BindableValue),
            typeof(GridColumnView), new UIPropertyMetadata(null));
        public static BindableValue GetBindableSignificantPropertyValue(DependencyObject obj)
        {
            return (BindableValue)obj.GetValue(BindableSignificantPropertyValueProperty);
        }
        public static void SetBindableSignificantPropertyValue(DependencyObject obj, BindableValue value)
        {
            obj.SetValue(BindableSignificantPropertyValueProperty, value);
        }
        public static PropertyUpdatePropertyData PositionDescriptionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GridColumnView), "PositionDescription");
        private string _PositionDescription;
        [SettingProperty]
        [CallOnChangedMethod]
        [CallUpdateMethod]
        public string PositionDescription
        {
            get { return PositionDescriptionProperty.GetPropertyValue(this, ref _PositionDescription); }
            set { PositionDescriptionProperty.UpdatePropertyValue(this, ref _PositionDescription, value); }
        }
        protected void OnPositionDescriptionChanged()
        {
            if (Model != null)
            {
                GridLength value = new GridLength();
                // Text that cannot be parsed, including null, leaves value at default(GridLength),
                // whose unit is Auto. A bad entry therefore sets the row or column to Auto instead
                // of throwing.
                try
                {
                    value = (GridLength)converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, PositionDescription);
                }
                catch
                {
                }
                Model.SetValue(SignificantProperty, value);
            }
        }
        protected void UpdatePositionDescription()
        {
            // Passes the current value back through the setter, so the setter's update handling
            // runs without the text changing.
            PositionDescription = PositionDescription;
        }

        protected override void AttachToModel()
        {
            base.AttachToModel();
            // A RowDefinition binds to its Height; any other model is treated as a
            // ColumnDefinition and binds to Width.
            RowDefinition row = Model as RowDefinition;
            if (row != null)
            {
                AttachPosition(row, RowDefinition.HeightProperty);
                return;
            }
            ColumnDefinition column = Model as ColumnDefinition;
            AttachPosition(column, ColumnDefinition.WidthProperty);
        }

        protected override void DetachFromModel(DefinitionBase oldValue)
        {
            base.DetachFromModel(oldValue);
            // Must mirror AttachPosition on the old definition. Otherwise that definition would
            // keep calling ValueChanged and refreshing this view after detach.
            BindableValue.EnableBoundPropertyChanged(oldValue, false, SignificantProperty, BindableSignificantPropertyValueProperty,
                ValueChanged);
            oldValue.DataContextChanged -= row_DataContextChanged;
        }
        public void ValueChanged(object sender, EventArgs e)
        {
            if (Model != null)
            {
                // For example, a star length of 2 formats as "2*", and a 100-pixel width formats
                // as "100".
                PositionDescription = converter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, 
                    (GridLength)Model.GetValue(SignificantProperty));
            }
        }
        void AttachPosition(DefinitionBase row, DependencyProperty property)
        {
            // Set first because ValueChanged and OnPositionDescriptionChanged both read
            // SignificantProperty once listening begins.
            SignificantProperty = property;
            RefreshPosition();
            BindableValue.EnableBoundPropertyChanged(row, true, property, BindableSignificantPropertyValueProperty,
                ValueChanged);
            row.DataContextChanged += row_DataContextChanged;
        }

        void RefreshPosition()
        {
            // Clearing the backing field directly skips the setter, so no empty length is pushed
            // into the model. The getter is then read again, and only a non-empty result is
            // invalidated.
            _PositionDescription = null;
            if (!string.IsNullOrEmpty(PositionDescription))
            {
                PositionDescriptionProperty.InvalidateProperty(this);
            }
        }

        void row_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context cleared to null leaves the current description in place.
            if (e.NewValue != null)
            {
                RefreshPosition();
            }
        }
    }
}
