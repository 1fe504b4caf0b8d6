/*
 * A change-notifying list that can also refresh a single item.
 */
using System.Collections;
using System.Collections.Specialized;

namespace DataBinding
{
    public interface IObservableList : INotifyCollectionChanged, IList
    {
        void RefreshItem(object item);
	}
}
