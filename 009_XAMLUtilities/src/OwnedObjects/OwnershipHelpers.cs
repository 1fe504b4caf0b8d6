/*
 * Extension methods that climb an IOwnedObject's owner chain and return the nearest owner of a
 * requested type that also passes an optional predicate.
 */
using System;
using System.Reflection;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
	public static class OwnershipHelpers
	{
		public static TOwnerType GetOwner<TOwnerType>(this IOwnedObject obj, Func<TOwnerType, bool> predicate) where TOwnerType : class
		{
			// The typed predicate is wrapped in an object predicate; the cast inside always
			// succeeds because the type test runs before the predicate.
			return obj.GetOwner(typeof(TOwnerType), o => predicate(o as TOwnerType)) as TOwnerType;
		}

		public static TOwnerType GetOwner<TOwnerType>(this IOwnedObject obj) where TOwnerType : class
		{
			return obj.GetOwner(typeof(TOwnerType)) as TOwnerType;
		}

		public static object GetOwner(this IOwnedObject obj, Type ownerType)
		{
			return obj.GetOwner(ownerType, null);
		}

		public static object GetOwner(this IOwnedObject obj, Type ownerType, Func<object,bool> predicate)
		{
			// The search starts at the object's owner, not the object itself. After each step obj
			// becomes the current owner, so the loop's step reads the next owner up.
			for (object curOwner = obj.Owner; curOwner != null; curOwner = obj.Owner)
			{
				if (ownerType.IsAssignableFrom(curOwner.GetType()))
				{
					if (predicate == null || predicate(curOwner))
					{
						return curOwner;
					}
				}

				obj = curOwner as IOwnedObject;

				// The climb stops at the first owner that is not itself owned, giving null if
				// nothing matched.
				if (obj == null)
				{
					break;
				}
			}

			return null;
		}
	}
}
