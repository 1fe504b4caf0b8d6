/*
 * Holds a typed owner that can also be read and set as a plain object through IOwnedObject, where
 * the setter casts to T. Each change to Owner goes through UpdatePropertyValue.
 */
using System;
using System.Runtime.Serialization;

namespace DataBinding
{
	[Serializable]
	[DataContract]
	public class BaseOwnedObject<T> : NotifyPropertyChangedBase, IOwnedObject
	{
		private T owner;

        object IOwnedObject.Owner
        {
            get { return Owner; }
            set { Owner = (T)value; }
        }

		[CallOnChangedMethod]
		public T Owner
		{
			get { return owner; }
			set { UpdatePropertyValue<BaseOwnedObject<T>, T>("Owner", ref owner, value); }
		}

        protected virtual void OnOwnerChanged()
        {
        }
	}
}
