/*
 * An object that holds a typed Owner. Setting Owner runs through the attribute pipeline, where
 * CallOnChangedMethod with PassOldValue leads to OnOwnerChanged(oldValue). That method detaches
 * from the old owner, attaches to the new one, and then runs a parameterless hook. The untyped
 * IOwnedObject.Owner accepts a T, or an IOwnedObject whose owner chain yields a T.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
    [DataContract]
    [Serializable]
    public class BaseOwnedObject<T> : NotifyPropertyChangedBase, IOwnedObject where T : class
    {
        #region Owner

        [NonSerialized]
        private T owner;

        [XmlIgnore]
        [CallOnChangedMethod(PassOldValue = true)]
        public T Owner
        {
            get { return owner; }
            set { UpdatePropertyValue<BaseOwnedObject<T>, T>("Owner", ref owner, value); }
        }

        object IOwnedObject.Owner
        {
            get
            {
                return Owner;
            }
            set
            {
                // A non-T value is treated as an IOwnedObject and its T owner is taken instead. A
                // value that is neither throws InvalidCastException.
                if (value == null || value is T)
                    Owner = (T)value;
                else
                    Owner = ((IOwnedObject)value).GetOwner<T>();
            }
        }

        /// <summary>
        /// Found by the On{Property}Changed convention. It detaches from the old owner before
        /// attaching to the new one, then runs the parameterless hook.
        /// </summary>
        protected virtual void OnOwnerChanged(T oldValue)
        {
            if (oldValue != null)
                DetachFromOwner(oldValue);
            if (Owner != null)
                AttachToOwner();
            OnOwnerChanged();
        }

        protected virtual void OnOwnerChanged()
        { }

        protected virtual void AttachToOwner()
        {
            
        }

        protected virtual void DetachFromOwner(T oldOwner)
        {
            
        }

        #endregion

        /// <summary>
        /// Holds the cached property data for "Owner", one per closed type
        /// BaseOwnedObject&lt;T&gt;.
        /// </summary>
        public static PropertyUpdatePropertyData OwnerProperty =
            PropertyUpdateData.GetPropertyUpdateData(typeof(BaseOwnedObject<T>), "Owner");
    }
}
