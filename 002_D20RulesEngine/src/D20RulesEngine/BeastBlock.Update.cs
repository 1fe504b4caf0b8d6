using System.Runtime.InteropServices;

namespace D20RulesEngine
{
    public partial class BeastBlock
    {
        static unsafe BeastBlock()
        {
            COMPANION_NAME_TS = "_COMPANION_NAME";
            COMPANION_APPEARANCE_TS = "_COMPANION_APPEARANCE";
            // Never freed: the prefix lives as long as the program.
            BEAST_STRING = (char*)Marshal.StringToHGlobalUni("BEAST");
        }

        /// <summary>
        /// Fills the block from the companion type element (null = no companion chosen yet).
        /// Defenses are the type's own plus the character's level; hit points, surges, attack
        /// bonus and ability scores come from the workspace's beast figures.
        /// </summary>
        public override unsafe void Update(D20Workspace ws, RulesElement* category)
        {
            ID = (category == null) ? "" : ws.RulesElementID(category);
            SetAbilityScores(ws, category);
            SetBeastPower(ws, category);
            SetSize(ws, category);
            SetDamage(ws, category);
            SetTrainedSkills(ws, category);
            Speed = (category == null) ? "" : ws.RulesElementField(category, "Speed");
            ArmorClass = Defense(ws, category, "Armor Class");
            FortitudeDefense = Defense(ws, category, "Fortitude Defense");
            ReflexDefense = Defense(ws, category, "Reflex Defense");
            WillDefense = Defense(ws, category, "Will Defense");
            Defenses = "AC " + ArmorClass + ", Fortitude " + FortitudeDefense + ", Reflex " + ReflexDefense + ", Will " + WillDefense;
            HitPoints = ws.BeastHitPoints().ToString();
            Surges = ws.BeastHealingSurges().ToString();
            AttackBonus = "+" + ws.BeastAttackBonus();
            BasicAttack = (category == null) ? "" : ws.RulesElementField(category, "Attack") + "; " + AttackBonus + " vs. AC; " + Damage;
        }

        private unsafe string Defense(D20Workspace ws, RulesElement* category, string name)
        {
            fixed (char* stat = name)
                return (category == null) ? "" : ((int)D20Workspace.LeadingNumber(ws.RulesElementField(category, name)) + (int)ws.Level() + GetCompanionStat(ws, stat)).ToString();
        }
    }
}
