/*
 * Replaces each new value of the decorated property with what a filter method on the declaring
 * type returns for the owner and that value.
 */
using System;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.Attributes
{
    public class FilteredValueAttribute : TranslatorBaseAttribute
    {
        /// <summary>
        /// Passed by reference to the lookup helper so it can store the resolved filter delegate
        /// here.
        /// </summary>
        Func<object, object, object> filterMethod;

        public FilteredValueAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }
        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            // The method is found by name, so a property named Title needs a method named
            // FilterTitle.
            newValue = (T)MethodCacheAttributeHelpers.GetMethod(DeclaringType, typeof(T), "Filter" + DeclaringPropertyName, ref filterMethod)(owner, newValue);
        }
    }
}
