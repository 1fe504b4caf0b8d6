/*
 * Computes one ability score for a character from the rules workspace and exposes it as
 * change-notifying properties. UpdateInternal looks up the raw score by Name, turns it into a
 * modifier, then adds half the owner's level. Each property reads and writes through its
 * registered PropertyUpdatePropertyData. The two modifier properties carry ProtectDuringUpdate, so
 * writes to them are discarded while the wrapper's SuspendDirty flag is set.
 */
using D20RulesEngine;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.Attributes;

namespace RulesEngineCommon
{
    public class AbilityInfo : RulesEnginePropertyWrapperBase<D20Char>
    {
        /// <summary>
        /// These registered descriptors tie each property name to its backing field, and the
        /// getters and setters below route reads and writes through them.
        /// </summary>
        public static PropertyUpdatePropertyData NameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AbilityInfo), "Name");
        public static PropertyUpdatePropertyData AbbreviationProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AbilityInfo), "Abbreviation");
        public static PropertyUpdatePropertyData ValueProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AbilityInfo), "Value");
        public static PropertyUpdatePropertyData ModifierProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AbilityInfo), "Modifier");
        public static PropertyUpdatePropertyData AdjustedModifierProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AbilityInfo), "AdjustedModifier");

        string _Name;
        string _Abbreviation;
        int _Value;
        int _Modifier;
        int _AdjustedModifier;

        public string Name { get { return NameProperty.GetPropertyValue<string>(this, ref _Name); } set { NameProperty.UpdatePropertyValue<string>(this, ref _Name, value); } }
        public string Abbreviation { get { return AbbreviationProperty.GetPropertyValue<string>(this, ref _Abbreviation); } set { AbbreviationProperty.UpdatePropertyValue<string>(this, ref _Abbreviation, value); } }
        [PropertyStorage, PropertyUpdate]
        public int Value { get { return ValueProperty.GetPropertyValue<int>(this, ref _Value); } set { ValueProperty.UpdatePropertyValue<int>(this, ref _Value, value); } }
        [ProtectDuringUpdate]
        public int Modifier { get { return ModifierProperty.GetPropertyValue<int>(this, ref _Modifier); } set { ModifierProperty.UpdatePropertyValue<int>(this, ref _Modifier, value); } }
        [ProtectDuringUpdate]
        public int AdjustedModifier { get { return AdjustedModifierProperty.GetPropertyValue<int>(this, ref _AdjustedModifier); } set { AdjustedModifierProperty.UpdatePropertyValue<int>(this, ref _AdjustedModifier, value); } }

        protected override void UpdateInternal()
        {
            // Order matters here: Value must be stored before Modifier reads it, and Modifier must
            // be stored before AdjustedModifier reads it.
            Value = Workspace.GetCharStat(Name);
            Modifier = Workspace.AbilityMod(Value);
            // Half the level uses integer division, so a level 7 owner with a modifier of 2 gets 2
            // + 3 = 5.
            AdjustedModifier = Modifier + Owner.Level / 2;
        }
    }
}
