/*
 * Storage attributes that pass a change on elsewhere: one invalidates another property of the data
 * source, and the other asks the owner's parent list to refresh the owner.
 */
using System;

namespace DataBinding
{
    public class InvalidatePropertyStorageAttribute : PropertyStorageAttribute
    {
        public string PropertyToInvalidate { get; set; }

        /// <summary>
        /// UpdatePropertyValue is overridden without forwarding, so only pushed values invalidate
        /// PropertyToInvalidate; invalidations of this property do not.
        /// </summary>
        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, T newValue)
        {
            dataSource.InvalidateProperty(PropertyToInvalidate);
        }
    }

    public class RefreshListPropertyStorageAttribute : PropertyStorageAttribute
    {
        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            IListedObject ilo = owner as IListedObject;
            if(ilo != null && ilo.ParentList != null)
            {
                IObservableList ol = ilo.ParentList as IObservableList;
                if(ol != null)
                {
                    ol.RefreshItem(owner);
                }
            }
        }
    }
}
