/*
 * Declares that the property named Name depends on this one. Only InvalidateProperty is
 * overridden, so both invalidating and updating this property invalidate Name; AllowMultiple lets
 * one property list several dependents.
 */
using System;

namespace DataBinding
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class DependentPropertyAttribute : PropertyStorageAttribute
    {
        public DependentPropertyAttribute() { }
        public DependentPropertyAttribute(string name) { Name = name; }
        public string Name { get; set; }
        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            dataSource.InvalidateProperty(Name);
        }
    }
}
