/*
 * Change-notifying object that exposes an IDataSource as its PropertyChangedStore.
 */
using System.ComponentModel;

namespace XAMLUtilities.NotificationProperties.Interfaces
{
    public interface IHasDataSource : INotifyPropertyChanged
    {
        IDataSource PropertyChangedStore { get; }
    }
}
