/*
 * Wraps a list view model and adds a grid-splitter view, then spreads one settings name over both
 * parts. The wrapped model, when it takes settings, and the splitter each get their own suffixed
 * name derived from the name set here.
 */
using System;
using System.Collections.Generic;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class ListViewModelWithSummaryPreview : ListViewModelWrapper, ISettingsObject
    {
        GridSplitterView _SplitterView;

        public ListViewModelWithSummaryPreview(IHaveState model)
            : base(model)
        {
        }

        [OwnedObject, Lazy]
        public GridSplitterView SplitterView
        {
            get { return SplitterViewProperty.GetPropertyValue(this, ref _SplitterView); }
            set { SplitterViewProperty.UpdatePropertyValue(this, ref _SplitterView, value); }
        }

        public string SettingName
        {
            get { return settingName; }
            // Setting "Orders" gives the model "Orders.List" and the splitter "Orders.Splitter". A
            // model that is not an ISettingsObject keeps its name, and only the splitter is
            // renamed.
            set
            {
                settingName = value;
                var model = Model as ISettingsObject;
                if (model != null) model.SettingName = String.Format("{0}.List", value);
                SplitterView.SettingName = String.Format("{0}.Splitter", value);
            }
        }
        string settingName;

        static public PropertyUpdatePropertyData SplitterViewProperty
            = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModelWithSummaryPreview),"SplitterView");
    }
}
