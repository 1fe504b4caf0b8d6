using System;
using System.Text.RegularExpressions;
using std;

namespace D20RulesEngine
{
    // Power stats: attack and damage of a power used with a weapon, and the checks the power
    // cards make on weapon and power pairs. Also the beast companion's damage.
    public unsafe partial class D20Workspace
    {
        /// <summary>
        /// The attack bonus, damage and defense of a power used with a weapon (or implement; none
        /// = unarmed). With no power, the weapon's default power is used (see DefaultPower); null
        /// when there is none. Attack = half level + ability modifier of the "Attack" field's
        /// ability + weapon proficiency (weapon powers, when proficient) + enhancement + the
        /// "Attack" stat's bonuses. Damage = the "Hit" field's [W] times the weapon's dice (1d4
        /// unarmed) or its own dice, + the ability modifier it names + enhancement + the "Damage"
        /// stat's bonuses. Each bonus is listed by name ("HALF-LEVEL", "abilmod", "Proficiency",
        /// "Enhancement", or the stat's bonus types).
        /// </summary>
        public D20PowerStats PowerStats(CharLoot* weapon, RulesElement* power, UInt32 flags)
        {
            if (power == null)
                power = DefaultPower(weapon, flags);
            if (power == null)
                return null;

            D20PowerStats stats = new D20PowerStats();
            RulesElement* @base = (weapon == null) ? null : CharLootBase(weapon);
            RulesElement* enchant = (weapon == null) ? null : CharLootEnchant(weapon);
            int enhancement = (enchant == null) ? 0 : (int)LeadingNumber(RulesElementField(enchant, "Enhancement"));
            string attack = RulesElementField(power, "Attack");
            int vs = attack.IndexOf(" vs", StringComparison.OrdinalIgnoreCase);
            stats.power = power;
            stats.mainhandWeapon = weapon;
            stats.attack_stat = stats.orig_attack_stat = ((vs < 0) ? attack : attack.Substring(0, vs)).Trim();
            stats.defense = (vs < 0) ? "" : attack.Substring(vs + 3).TrimStart('.').Trim();
            stats.healing = stats.conditions = stats.healing_components = "";

            BonusList* att = null;
            AddPowerBonus(&att, "HALF-LEVEL", StockStatHalfLevel());
            AddPowerBonus(&att, "abilmod", AbilityScoreMod(stats.attack_stat));
            if (@base != null && @base->type == db->type_weapon && RulesElementField(power, "Keywords").IndexOf("Weapon", StringComparison.OrdinalIgnoreCase) >= 0 && IsProficient(@base, null))
                AddPowerBonus(&att, "Proficiency", (int)LeadingNumber(RulesElementField(@base, "Proficiency Bonus")));
            AddPowerBonus(&att, "Enhancement", enhancement);
            AddStatBonuses(&att, "Attack");
            stats.att_type_max = att;
            stats.attack = BonusTotal(att, out stats.hit_components);

            string hit = RulesElementField(power, "Hit");
            Match times = Regex.Match(hit, @"(\d+)\[W\]");
            Match dice = Regex.Match((@base != null) ? RulesElementField(@base, "Damage") : (((flags & UNARMED) != 0) ? "1d4" : ""), @"^(\d+)d(\d+)");
            Match mod = Regex.Match(hit, @"(\w+) modifier");
            BonusList* dmg = null;
            stats.damage_stat = mod.Success && AbilityScoreMod(mod.Groups[1].Value) != int.MinValue;
            if (stats.damage_stat)
                AddPowerBonus(&dmg, "abilmod", AbilityScoreMod(mod.Groups[1].Value));
            AddPowerBonus(&dmg, "Enhancement", enhancement);
            AddStatBonuses(&dmg, "Damage");
            stats.dmg_type_max = dmg;
            int bonus = BonusTotal(dmg, out stats.dmg_components);
            string roll = (times.Success && dice.Success) ? (int.Parse(times.Groups[1].Value) * int.Parse(dice.Groups[1].Value)) + "d" + dice.Groups[2].Value : Regex.Match(hit, @"\d+d\d+").Value;
            stats.damage = (hit.Length == 0) ? "" : roll + ((bonus == 0) ? "" : bonus.ToString("+0;-0"));
            return stats;
        }

        // Zero bonuses are left out of the list.
        private void AddPowerBonus(BonusList** list, string name, int value)
        {
            if (value != 0 && value != int.MinValue)
                Module1.AddBonus(list, Module1.InternString(table, name), value);
        }

        // The stacked bonuses of a stat, by bonus type.
        private void AddStatBonuses(BonusList** list, string stat)
        {
            for (uint i = 0; i < CharStatBonusCount(stat); i++)
                AddPowerBonus(list, CharStatBonusName(stat, i), CharStatBonus(stat, i));
        }

        // The sum of a bonus list, and its lines ("+3 abilmod").
        private static int BonusTotal(BonusList* list, out string lines)
        {
            int total = 0;
            lines = "";
            for (uint i = 0; list != null && i < Module1.GetSizedCount(list); i++)
            {
                total += Module1.GetBonusValue(list, i);
                lines += Module1.GetBonusValue(list, i).ToString("+0;-0") + " " + Module1.GetBonusName(list, i) + "\n";
            }
            return total;
        }

        // The modifier of the named ability score; int.MinValue when no score has that name.
        private int AbilityScoreMod(string name)
        {
            int i;
            fixed (char* c = name)
                i = Module1.FindAbilityIndex(&character->scores, c, (uint)name.Length);
            return (i < 0) ? int.MinValue : score_mod((uint)i);
        }

        // Proficient with an item = its prerequisites (the proficiency it needs) are met.
        public Boolean IsProficient(RulesElement* item, CharLevel* level)
        {
            return Module1.CheckPrereqTree(this, level, item, item->internal_prereqs);
        }

        public Boolean IsMeleeWeapon(RulesElement* weapon)
        {
            return RulesElementField(weapon, "Weapon Category").IndexOf("Melee", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // A ranged weapon, or a thrown one.
        public Boolean IsRangedWeapon(RulesElement* weapon)
        {
            return RulesElementField(weapon, "Weapon Category").IndexOf("Ranged", StringComparison.OrdinalIgnoreCase) >= 0
                || RulesElementField(weapon, "Properties").IndexOf("Thrown", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // A power used in melee or at range ("Melee or Ranged weapon").
        public Boolean IsDualPower(RulesElement* power)
        {
            string type = RulesElementField(power, "Attack Type");
            return type.IndexOf("Melee", StringComparison.OrdinalIgnoreCase) >= 0 && type.IndexOf("Ranged", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // A melee weapon that can be thrown.
        public Boolean IsDualWeapon(CharLoot* weapon)
        {
            RulesElement* @base = CharLootBase(weapon);
            return @base->type == db->type_weapon && IsMeleeWeapon(@base) && IsRangedWeapon(@base);
        }

        /// <summary>
        /// A weapon power with a weapon that can make its attack (melee, ranged), or an implement
        /// power with an implement.
        /// </summary>
        public Boolean IsValidPowerCombo(CharLoot* weapon, RulesElement* power)
        {
            if (weapon == null || power == null)
                return false;
            RulesElement* @base = CharLootBase(weapon);
            string keywords = RulesElementField(power, "Keywords");
            string type = RulesElementField(power, "Attack Type");
            if (@base->type == db->type_weapon && keywords.IndexOf("Weapon", StringComparison.OrdinalIgnoreCase) >= 0)
                return (type.IndexOf("Melee", StringComparison.OrdinalIgnoreCase) >= 0 && IsMeleeWeapon(@base))
                    || (type.IndexOf("Ranged", StringComparison.OrdinalIgnoreCase) >= 0 && IsRangedWeapon(@base));
            return keywords.IndexOf("Implement", StringComparison.OrdinalIgnoreCase) >= 0 && IsImplement(weapon);
        }

        // The powers the character's power swaps offer in place of others.
        public uint AlternateCount()
        {
            uint count = 0;
            while (GetAlternate(count) != null)
                count++;
            return count;
        }

        public RulesElement* GetAlternate(uint index)
        {
            for (CharElement* chel = character->elements; chel != null; chel = chel->next)
            {
                RulesElement* elem = Module1.GetCharElementRules(chel);
                for (InternalRule* rule = (elem == null) ? null : elem->rules; rule != null; rule = rule->next)
                {
                    string name = InternalRulePowerswap(rule);
                    RulesElement* power = (name == null) ? null : FindRulesElement(name, db->type_power);
                    if (power != null && index-- == 0)
                        return power;
                }
            }
            return null;
        }

        // The companion's "Damage" field plus its "Damage" stat.
        public String BeastDamage()
        {
            RulesElement* beast = Module1.BeastElement(this);
            int bonus = Module1.BeastStat(this, "Damage");
            return ((beast == null) ? "" : RulesElementField(beast, "Damage")) + ((bonus == 0) ? "" : bonus.ToString("+0;-0"));
        }
    }
}
