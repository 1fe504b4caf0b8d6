/*
 * Reads a property as the name of the character's element of the type named by Name or by the
 * property's name. The element is the one given by IterateCharElements when started from null, and
 * the result is null when there is none.
 */
namespace RulesEngineCommon
{
    using D20RulesEngine;

    public class TypeStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public string Name { get; set; }

        protected override unsafe object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            D20Workspace workspace = owner.Builder.Workspace;
            RulesElement* element = workspace.CharToRulesElement(workspace.IterateCharElements(null, workspace.TypeByName(Name ?? DeclaringProperty.Name)));
            if (element == null) return null;
            return workspace.RulesElementName(element);
        }

        /// <summary>
        /// Left empty, so writes to the property never reach the engine.
        /// </summary>
        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
        }
    }
}
