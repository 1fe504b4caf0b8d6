/*
 * Property-storage attributes tie a wrapper property to a value held in the rules engine.
 * InvalidateProperty compares the property's current value with the engine value and, when they
 * differ, writes the property value into the engine. It then either runs a full builder update or
 * just marks the builder dirty, depending on RequiresUpdate. The text-string variant stores the
 * value as a workspace text string.
 */
using DataBinding;
using System;

namespace RulesEngineCommon
{
    public abstract class RulesEnginePropertyStorageAttribute : PropertyStorageAttribute
    {
        protected abstract object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue);
        protected abstract void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue);
        public bool RequiresUpdate
        {
            get;
            set;
        }

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> getter)
        {
            var propertyValue = getter();
            var ownerWrapper = owner as IRulesEnginePropertyWrapper;
            // Skipped while SuspendDirty is set, so values copied from the engine during Update
            // are not written straight back.
            if (!ownerWrapper.SuspendDirty)
            {
                var engineValue = GetRulesEngineValue(ownerWrapper, propertyValue);
                // Uses Object.Equals, so values compare by value: a boxed 3 and another boxed 3
                // count as equal and cause no write.
                if (!Object.Equals(engineValue, propertyValue))
                {
                    UpdatePropertyValueInternal(ownerWrapper, propertyValue);
                    if (RequiresUpdate)
                    {
                        ownerWrapper.Builder.Update();
                    }
                    else
                    {
                        ownerWrapper.Builder.MakeDirty();
                    }
                }
            }
        }

    }

    public class TextStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public string Name { get; set; }

        protected override object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            // The key is Name, or the property's own name when Name is null. For example, an int
            // property "Foo" whose text string is "3" reads back as 3 and writes
            // Convert.ToString(3), which is "3".
            return Convert.ChangeType(
                owner.Builder.Workspace.GetTextString(Name ?? DeclaringProperty.Name), 
                DeclaringProperty.PropertyType);
        }

        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            owner.Builder.Workspace.SetTextString(Name ?? DeclaringProperty.Name, Convert.ToString(newValue));
        }
    }
}
