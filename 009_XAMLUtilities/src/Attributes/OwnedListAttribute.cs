using System.Collections;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.Attributes
{
    /// <summary>
    /// Gives list items their owner and parent list when added, and clears both when removed.
    /// </summary>
    public class OwnedListAttribute : AttachedListAttribute
    {
        public OwnedListAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }

        protected override void AttachToItem(object newItem, object owner, IList parentList, bool weak)
        {
            base.AttachToItem(newItem, owner, parentList, weak);
            SetOwner(newItem, owner, parentList, weak);
        }

        static void SetOwner(object newItem, object owner, IList parentList, bool weak)
        {
            var ownedItem = newItem as IOwnedObject;
            if (ownedItem != null)
            {
                // When weak, an item that already has an owner keeps it; only an unowned item
                // takes this one.
                if (!weak || ownedItem.Owner == null)
                {
                    ownedItem.Owner = owner;
                }
            }
            var listedItem = newItem as IListedObject;
            if (listedItem != null)
            {
                listedItem.ParentList = parentList;
            }
        }

        protected override void DetachFromItem(object oldItem, object owner, IList collection, bool weak)
        {
            // Owner and parent list are cleared before the base detach runs, the reverse of the
            // attach order. A weak list clears only an owner that is still this owner.
            var ownedItem = oldItem as IOwnedObject;
            SetOwner(oldItem, null, null, weak && (ownedItem == null || ownedItem.Owner != owner));
            base.DetachFromItem(oldItem, owner, collection, weak);
        }
    }
}
