/*
 * Finds an object's nearest owner of a given type by following the Owner chain upward.
 */
using System;

namespace DataBinding
{
    public static class OwnershipHelpers
    {
        public static TOwnerType GetOwner<TOwnerType>(this IOwnedObject obj)
            where TOwnerType : class
        {
            return GetOwner(obj, typeof(TOwnerType)) as TOwnerType;
        }

        public static object GetOwner(this IOwnedObject obj, Type ownerType)
        {
            // Stops with null once an owner is not itself owned; for example, if A is owned by B
            // and B by C, and only C matches, the result is C.
            for (var owner = obj.Owner; owner != null; owner = obj.Owner)
            {
                if (ownerType.IsAssignableFrom(owner.GetType()))
                    return owner;
                obj = owner as IOwnedObject;
                if (obj == null)
                    break;
            }
            return null;
        }
    }
}
