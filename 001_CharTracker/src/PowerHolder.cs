using D20RulesEngine;

namespace CharTracker
{
    /// <summary>
    /// One row of the powers index: the power's name and how many uses it has per encounter or
    /// day (0 for at-will powers).
    /// </summary>
    public class PowerHolder
    {
        public string Name;
        public int PowerUses;

        public unsafe PowerHolder(RulesElement* power, CharLoot* weapon, string powerType,
            string weaponName, string name, bool hasUses, int uses)
        {
            Name = name;
            PowerUses = uses;
        }
    }
}
