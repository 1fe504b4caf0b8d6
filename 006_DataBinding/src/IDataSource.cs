/*
 * Contract for a change-notifying store that updates a named property's backing field and can
 * invalidate a property by name.
 */
using System;
using System.ComponentModel;

namespace DataBinding
{
    public interface IDataSource : INotifyPropertyChanged
    {
        void InvalidateProperty(string propertyName);
        bool UpdatePropertyValue<TOwnerType, TValueType>(string propertyName, ref TValueType currentValue, TValueType newValue, Action<TValueType> valueChanged);
    }
}
