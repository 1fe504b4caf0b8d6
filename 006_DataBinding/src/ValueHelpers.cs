/*
 * Property update helpers: a static compare-and-assign, plus extension methods that route updates
 * to an object's data source.
 */
using System;

namespace DataBinding
{
    public static class ValueHelpers
    {
        /// <summary>
        /// Equality uses object.Equals, so an equal value or two nulls leave the field unchanged
        /// and return false; on a change, the callback receives the new value.
        /// </summary>
        public static bool UpdatePropertyValue<TOwnerType, TValueType>(ref TValueType currentValue, TValueType newValue, Action<TValueType> valueChanged)
        {
            if (object.Equals(currentValue, newValue))
                return false;
            currentValue = newValue;
            valueChanged(currentValue);
            return true;
        }

        /// <summary>
        /// Passes a null change callback to the data source.
        /// </summary>
        public static bool UpdatePropertyValue<TOwnerType, TValueType>(this IHasDataSource self, string propertyName, ref TValueType currentValue, TValueType newValue)
        {
            return UpdatePropertyValue<TOwnerType, TValueType>(self, propertyName, ref currentValue, newValue, null);
        }

        public static bool UpdatePropertyValue<TOwnerType, TValueType>(this IHasDataSource self, string propertyName, ref TValueType currentValue, TValueType newValue, Action<TValueType> valueChanged)
        {
            return self.PropertyChangedStore.UpdatePropertyValue<TOwnerType, TValueType>(propertyName, ref currentValue, newValue, valueChanged);
        }
    }
}
