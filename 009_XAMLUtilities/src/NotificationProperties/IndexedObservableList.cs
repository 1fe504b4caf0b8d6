/*
 * Observable list that also indexes its IDataItem elements by ID for FindByID. Insert, remove,
 * replace and clear each update the dictionary alongside the list. Inserting an item whose ID is
 * already indexed removes the earlier item first.
 */
using System.Collections.Generic;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.NotificationProperties
{
    public class IndexedObservableList<TElementType>
        : ObservableList<TElementType>
    {
        private Dictionary<string, TElementType> byId = new Dictionary<string, TElementType>();

        protected override void InsertItem(int index, TElementType item)
        {
            base.InsertItem(index, item);
            var dataItem = (item as IDataItem);
            if (dataItem != null)
            {
                TElementType removeItem;
                // base.Remove goes through the overridden RemoveItem, which drops the old ID from
                // byId, so the Add below does not throw on a duplicate key.
                if (byId.TryGetValue(dataItem.ID, out removeItem))
                    base.Remove(removeItem);
                byId.Add(dataItem.ID, item);
            }

        }

        protected override void RemoveItem(int index)
        {
            // The ID is read before base.RemoveItem, while the item is still at that index.
            var dataItem = this[index] as IDataItem;
            if (dataItem != null)
                byId.Remove(dataItem.ID);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            byId.Clear();
            base.ClearItems();
        }

        protected override void SetItem(int index, TElementType item)
        {
            // The replaced item's ID is removed before the indexer assignment below adds or
            // overwrites the new one.
            var oldItem = this[index] as IDataItem;
            if (oldItem != null)
                byId.Remove(oldItem.ID);
            base.SetItem(index, item);
            var dataItem = item as IDataItem;
            if (dataItem != null)
                byId[dataItem.ID] = item;
        }

        public TElementType FindByID(string id)
        {
            // A null ID returns default, because Dictionary rejects null keys. An unknown ID also
            // returns default through TryGetValue.
            if (id == null)
                return default(TElementType);

            TElementType element;
            byId.TryGetValue(id, out element);
            return element;
        }
    }
}
