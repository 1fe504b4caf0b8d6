/*
 * Binds a named property of the view as the presentation-side value of a data adapter, reading and
 * writing it through a NonNotifyingPropertyAdapter that is created on first use and cached, with
 * its Model following the attached view. Unlike the notifying variant, it never subscribes to
 * change events, so edits made on the view side are seen only when GetViewValue is called.
 */
using System;

namespace AlviVik.Magicka
{
    public class ByNonNotifyingPropertyViewAdapter<DataType, AdaptableViewType> : DataPresentationViewAdapter<AdaptableViewType, DataType>
        where AdaptableViewType : class
    {
        String viewPropertyName;
        NonNotifyingPropertyAdapter<DataType, AdaptableViewType> viewValueAdapter;

        /// <summary>
        /// The adapter is built once from viewPropertyName, so the name must already be set when
        /// this first runs.
        /// </summary>
        NonNotifyingPropertyAdapter<DataType, AdaptableViewType> GetViewValueAdapter()
        {
            if (viewValueAdapter == null)
            {
                viewValueAdapter = new NonNotifyingPropertyAdapter<DataType, AdaptableViewType>(viewPropertyName);
            }
            return viewValueAdapter;
        }

        protected override void detachFromView()
        {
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

        public ByNonNotifyingPropertyViewAdapter(String viewPropertyName)
        {
            this.viewPropertyName = viewPropertyName;
        }

        public ByNonNotifyingPropertyViewAdapter(String viewPropertyName, AdaptableViewType view)
        {
            // The name is stored before View is assigned, so any adapter built through View
            // already has it.
            this.viewPropertyName = viewPropertyName;
            View = view;
        }
    }
}
