/*
 * Base for attributes that react to changes of DeclaringProperty. By default, a pushed value is
 * forwarded to InvalidateProperty as a getter returning newValue, and InvalidateProperty does
 * nothing. A subclass that overrides only InvalidateProperty therefore reacts to both pushed
 * values and invalidations.
 */
using System;
using System.Reflection;

namespace DataBinding
{
    public abstract class PropertyStorageAttribute : Attribute
    {
        public PropertyStorageAttribute()
        {
            Priority = PropertyStoragePriority.Medium;
        }

        public PropertyStoragePriority Priority { get; set; }
        public PropertyInfo DeclaringProperty { get; set; }

        public virtual void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, T newValue)
        {
            InvalidateProperty(owner, dataSource, () => newValue);
        }

        public virtual void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
        }
    }
}
