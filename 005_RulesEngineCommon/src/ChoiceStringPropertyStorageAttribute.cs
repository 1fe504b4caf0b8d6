/*
 * Maps a string property onto the character's choice of a rules element whose type is named by
 * Name, or by the property's own name when Name is null. Reading returns the chosen element's
 * name, or null when nothing is chosen. Writing picks a candidate with the same name (ignoring
 * case), clears the choice for an empty string, or else stores a custom choice.
 */
using System;

namespace RulesEngineCommon
{
    using D20RulesEngine;

    public class ChoiceStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public string Name { get; set; }

        protected override unsafe object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            RulesElement* element = RulesEngineValueHelpers.GetChosenElement(owner.Builder.Workspace, owner.Builder.Workspace.TypeByName(Name ?? DeclaringProperty.Name));
            if (element == null) return null;
            return owner.Builder.Workspace.RulesElementName(element);
        }

        protected override unsafe void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            D20Type* type = owner.Builder.Workspace.TypeByName(Name ?? DeclaringProperty.Name);
            M_D20Choice choice = owner.Builder.Workspace.IterateCharChoices(null, type);
            // When the character has no choice of this type, the new value is dropped.
            if (choice == null) return;

            RulesElement* match = null;
            // The loop does not stop at a match, so if several candidates share the name the last
            // one is chosen.
            for (uint i = 0; i < choice.choice_count; i++)
            {
                RulesElement* candidate = choice.ChoiceElement(i);
                if (String.Equals(owner.Builder.Workspace.RulesElementName(candidate), Convert.ToString(newValue), StringComparison.InvariantCultureIgnoreCase))
                    match = candidate;
            }

            if (match != null)
            {
                choice.Choose(match);
                return;
            }

            if (String.IsNullOrEmpty(Convert.ToString(newValue)))
            {
                choice.Choose(-1);
                return;
            }

            choice.ChooseCustom(owner.Builder.Workspace, Convert.ToString(newValue), null);
        }
    }
}
