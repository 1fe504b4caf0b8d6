/*
 * Change-notifying store whose UpdatePropertyValue takes a backing field by reference and a new
 * value; the store also exposes its owner.
 */
using System.ComponentModel;

namespace XAMLUtilities.NotificationProperties.Interfaces
{
    public interface IDataSource : INotifyPropertyChanged
    {
        bool UpdatePropertyValue<TOwnerType, TValueType>(string propertyName, ref TValueType currentValue, TValueType newValue);

        object DataSourceOwner { get; }

        void OnPropertyChanged(string propertyName);
    }
}
