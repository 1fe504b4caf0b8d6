using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace XAMLUtilities.NotificationProperties.Interfaces
{
    /// <summary>
    /// Class that inherits this interface supports collection changing notification and can be sorted, if handled.
    /// </summary>
    public interface IObservableList : INotifyCollectionChanged, IList, INotifyPropertyChanged
    {
        /// <summary>
        /// Call this method to refresh the display of a specific item in the list.
        /// </summary>
        /// <remarks>
        /// If the object is not in the list, this method will do nothing.
        /// </remarks>
        void RefreshItem(object item);

        /// <summary>
        /// Call this method to refresh the display of the entire list.
        /// </summary>
        /// <remarks>
        /// This method invalidates the entire list and its sort order.
        /// </remarks>
        void Refresh();

        /// <summary>
        /// Filters an item that is being added to the list.
        /// </summary>
        /// <param name="item">The item to filter</param>
        /// <returns>The object to add or insert into the list, or null if the item should not be included</returns>
        object FilterItem(object item);
    }
}
