/*
 * Marks an object that hands its property updates to a data source.
 */
using System.ComponentModel;

namespace DataBinding
{
    public interface IHasDataSource : INotifyPropertyChanged
    {
        IDataSource PropertyChangedStore { get; }
    }
}
