/*
 * Property storage attributes that link a property's value to its owner. When the stored value
 * changes, the old value is detached and the new one attached. One variant sets or clears Owner on
 * a single IOwnedObject. The list variant does the same for every IOwnedObject item in a
 * collection, also setting ParentList on IListedObject items, and keeps doing so as the collection
 * raises CollectionChanged.
 */
using System.Linq;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;

namespace DataBinding
{
    public abstract class AttachToPropertyAttribute : PropertyStorageAttribute
    {
        protected abstract void Attach(object owner, IDataSource dataSource, object newValue);
        protected abstract void Detach(object owner, IDataSource dataSource, object oldValue);

        /// <summary>
        /// Detach runs before Attach, so an object that is both old and new ends up attached. A
        /// null side is skipped: setting null only detaches, and replacing null only attaches.
        /// </summary>
        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, T newValue)
        {
            if (oldValue != null)
            {
                Detach(owner, dataSource, oldValue);
            }

            if (newValue != null)
            {
                Attach(owner, dataSource, newValue);
            }
        }
    }

    public class OwnedObjectAttribute : AttachToPropertyAttribute
    {
        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            newValue.ActOnNotNull(delegate(IOwnedObject obj) {  obj.Owner = owner; });
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            IOwnedObject iOwned = oldValue as IOwnedObject;
            // Owner is cleared only while it still points at this owner, so an object already
            // handed to another owner keeps that owner.
            if(iOwned != null && iOwned.Owner == owner)
            {
                iOwned.Owner = null;
            }
        }
    }

    public class OwnedListAttribute : AttachToPropertyAttribute
    {
        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            // react to later changes
            INotifyCollectionChanged notifyingList = newValue as INotifyCollectionChanged;
            IEnumerable notifyingItems = newValue as IEnumerable;
            // Snapshot of the owned items. A Reset event is compared against it to find items that
            // disappeared, and it is refreshed after every event.
            List<IOwnedObject> attachedItems = notifyingItems != null ? notifyingItems.OfType<IOwnedObject>().ToList() : new List<IOwnedObject>();
            notifyingList.CollectionChanged += delegate(object s, NotifyCollectionChangedEventArgs e)
                {
                    // Example: a list holding a and b is cleared with a Reset. The snapshot {a, b}
                    // minus the now-empty list leaves a and b, which are released.
                    if (e.Action == NotifyCollectionChangedAction.Reset && notifyingItems != null)
                    {
                        // A reset carries no old items, so items no longer present are released here.
                        foreach (var osOld in attachedItems.Except(notifyingItems.OfType<IOwnedObject>()).ToList())
                        {
                            AttachToItem(osOld, null, null);
                        }
                    }
                    if (e.OldItems != null)
                    {
                        var oldItems = e.OldItems.OfType<IOwnedObject>();
                        // Items that appear in both OldItems and NewItems, as in a Move, are not
                        // released here; they are re-attached below.
                        if (e.NewItems != null)
                        {
                            oldItems = oldItems.Except(e.NewItems.OfType<IOwnedObject>());
                        }

                        foreach (var osOld in oldItems)
                        {
                            AttachToItem(osOld, null, null);
                        }
                    }
                    if (e.NewItems != null)
                    {
                        foreach (IOwnedObject ios in e.NewItems.OfType<IOwnedObject>())
                        {
                            AttachToItem(ios, owner, notifyingList as IList);
                        }
                    }
                    if (notifyingItems != null)
                    {
                        attachedItems = notifyingItems.OfType<IOwnedObject>().ToList();
                    }
                };

            // initialize
            IList list = newValue as IList;
            if (list != null)
            {
                foreach (IOwnedObject ios in list)
                {
                    AttachToItem(ios, owner, list);
                }
            }
        }

        /// <summary>
        /// Sets Owner and, for IListedObject items, ParentList; passing null for both releases the
        /// item.
        /// </summary>
        static void AttachToItem(IOwnedObject newItem, object owner, IList parentList)
        {
            newItem.Owner = owner;
            IListedObject iListedItem = newItem as IListedObject;
            if (iListedItem != null)
            {
                iListedItem.ParentList = parentList;
            }
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            IList list = oldValue as IList;
            if (list != null)
            {
                foreach (IOwnedObject ios in list.OfType<IOwnedObject>())
                {
                    AttachToItem(ios, null, null);
                }
            }
        }
    }
}
