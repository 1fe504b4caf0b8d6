/*
 * Storage attributes that respond to a property change by calling a method on the owner, found by
 * reflection. The method name is MethodName when set, otherwise a name derived from the declaring
 * property. One variant calls On{Name}Changed when a value is pushed; the other calls Update{Name}
 * when the property is invalidated.
 */
using System;
using System.Reflection;

namespace DataBinding
{
    public abstract class CallMethodStorageAttribute : PropertyStorageAttribute
    {
        protected abstract string GetMethodName(object owner);
        public string MethodName { get; set; }
        public MethodInfo UpdateMethod { get; set; }
        /// <summary>
        /// The lookup covers public and non-public instance methods, and its result is cached in
        /// UpdateMethod. A lookup that finds nothing leaves UpdateMethod null, so it is retried on
        /// the next call. If the name has several overloads, Type.GetMethod throws
        /// AmbiguousMatchException.
        /// </summary>
        protected virtual MethodInfo GetUpdateMethod(object owner)
        {
            if (UpdateMethod == null)
            {
                UpdateMethod = owner.GetType().GetMethod(MethodName ?? GetMethodName(owner), BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            }
            return UpdateMethod;
        }
    }

    public class CallOnChangedMethodAttribute : CallMethodStorageAttribute
    {

        public CallOnChangedMethodAttribute()
        {
            Priority = PropertyStoragePriority.Low;
        }

        public bool PassOldValue { get; set; }

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, T newValue)
        {
            this.GetUpdateMethod(owner);
            object[] parms = null;
            // With PassOldValue the method receives the old value as its only argument; otherwise
            // parms stays null and the method is invoked with no arguments.
            if (this.PassOldValue)
            {
                parms = new object[] { oldValue };
            }
            this.GetUpdateMethod(owner).Invoke(owner, parms);
        }

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            // do not call the property changed callback when pulling values
        }

        protected override string GetMethodName(object owner)
        {
            // For a property named Total this yields OnTotalChanged.
            return string.Format("On{0}Changed", DeclaringProperty.Name);
        }
    }

    public class CallUpdateMethodAttribute : CallMethodStorageAttribute
    {
        public CallUpdateMethodAttribute()
        {
            this.Priority = PropertyStoragePriority.High;
        }

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            this.GetUpdateMethod(owner).Invoke(owner, null);
        }

        /// <summary>
        /// Pushed values are ignored; only invalidation calls the update method.
        /// </summary>
        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, T newValue)
        {
            return;
        }

        protected override string GetMethodName(object owner)
        {
            // For a property named Total this yields UpdateTotal.
            return "Update" + DeclaringProperty.Name;
        }
    }
}
