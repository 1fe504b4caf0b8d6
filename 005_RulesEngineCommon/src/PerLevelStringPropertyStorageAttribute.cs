/*
 * Stores a property as a per-level string in the workspace, keyed by Name or by the property's
 * name.
 */
namespace RulesEngineCommon
{
    using D20RulesEngine;

    public class PerLevelStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public string Name { get; set; }

        protected override unsafe object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            string value = owner.Builder.Workspace.GetPerLevelString(Name ?? DeclaringProperty.Name, null);
            // The result type follows the property's current value: a currency value is parsed
            // from the string into a new D20Currency, and anything else is returned as the raw
            // string.
            if (propertyValue is D20Currency)
            {
                D20Currency currency = new D20Currency();
                currency.FromString(value);
                return currency;
            }
            return value;
        }

        protected override unsafe void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            // Every value is stored as its ToString text.
            owner.Builder.Workspace.SetPerLevelString(Name ?? DeclaringProperty.Name, null, newValue.ToString());
        }
    }
}
