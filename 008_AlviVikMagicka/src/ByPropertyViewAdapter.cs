/*
 * Binds a named property of an IPropertiedAdaptable view as the presentation-side value of a data
 * adapter. A PropertyAdapter, created on first use and cached, reads and writes the property on
 * whichever view is attached. Its ValueChanged event is forwarded to handleViewValueChanged, so
 * edits made on the view side reach the base adapter without polling.
 */
using System;

namespace AlviVik.Magicka
{
    public class ByPropertyViewAdapter<DataType, AdaptableViewType> : DataPresentationViewAdapter<AdaptableViewType, DataType>
        where AdaptableViewType : class, IPropertiedAdaptable
    {
        String viewPropertyName;
        PropertyAdapter<DataType, AdaptableViewType> viewValueAdapter;

        PropertyAdapter<DataType, AdaptableViewType> GetViewValueAdapter()
        {
            if (viewValueAdapter == null)
            {
                viewValueAdapter = new PropertyAdapter<DataType, AdaptableViewType>(viewPropertyName);
                // This subscription is made only once, when the adapter is first built; the old
                // and new values are ignored and only the fact of a change is reported.
                viewValueAdapter.ValueChanged +=
                    delegate(DataType oldValue, DataType newValue)
                    {
                        handleViewValueChanged();
                    };
            }
            return viewValueAdapter;
        }

        protected override void detachFromView()
        {
            // The cached adapter and its single subscription survive detach and reattach; only
            // Model changes.
            GetViewValueAdapter().Model = null;
        }

        protected override void attachToView()
        {
            GetViewValueAdapter().Model = View;
        }

        protected override DataType GetViewValue()
        {
            return GetViewValueAdapter().Value;
        }

        protected override void SetViewValue(DataType newViewValue)
        {
            GetViewValueAdapter().Value = newViewValue;
        }

        public ByPropertyViewAdapter(String viewPropertyName)
        {
            this.viewPropertyName = viewPropertyName;
        }

        public ByPropertyViewAdapter(String viewPropertyName, AdaptableViewType view)
        {
            this.viewPropertyName = viewPropertyName;
            View = view;
        }
    }
}
