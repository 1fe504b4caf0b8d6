using System;
using System.Collections.Generic;

namespace D20RulesEngine
{
    // The update entry points, choice iteration and the stats the sheet reads.
    public unsafe partial class D20Workspace
    {
        // Set by UpdateSelections when it made a choice by itself, so DoUpdate runs again.
        private bool auto_chosen;

        /// <summary>
        /// With auto_opt, choices that have a single legal option are made, and the character is
        /// updated again until no more such choices turn up.
        /// </summary>
        public Boolean DoUpdate(Boolean auto_opt)
        {
            Module1.active_ws = this;
            bool ok;
            int rounds = 0;
            do
            {
                auto_chosen = false;
                ok = UpdateInternal(auto_opt);
            } while (ok && auto_chosen && ++rounds < 30);
            return ok;
        }

        public Boolean UpdateSelections(Boolean auto_opt)
        {
            if (!auto_opt)
                return true;
            for (D20Choice* ch = NextAutoChoice(null, false); ch != null; ch = NextAutoChoice(ch, false))
            {
                if (Module1.TryAutoCompleteChoice(ch, this, true))
                    auto_chosen = true;
            }
            return true;
        }

        // The next open choice (not an optional one) that has exactly one legal option, which
        // AutoUpdate would make.
        public D20Choice* NextAutoChoice(D20Choice* prev, Boolean strict)
        {
            for (D20Choice* ch = IterateCharChoices(prev, null); ch != null; ch = IterateCharChoices(ch, null))
            {
                if (Module1.ResolveChosenElement(ch) != null || ch->existing != 0 || ch->optional)
                    continue;
                if (Module1.SingleLegalOption(ch) >= 0)
                    return ch;
            }
            return null;
        }

        // Passing null for prev means to start with the first; a null type means any type.
        internal D20Choice* IterateCharChoices(D20Choice* prev, D20Type* type)
        {
            for (D20Choice* ch = (prev == null) ? character->choices : prev->next; ch != null; ch = ch->next)
            {
                if ((type == null || ch->rule->type == type) && Module1.IsChoiceActive(ch, this))
                    return ch;
            }
            return null;
        }

        public M_D20Choice IterateCharChoices(M_D20Choice prev)
        {
            D20Choice* choice = IterateCharChoices((prev == null) ? null : prev.wrapped, null);
            return (choice == null) ? null : new M_D20Choice(choice);
        }

        // Choices that replace an element the character already has (retraining).
        public D20Choice* IterateReplaceChoices(D20Choice* prev)
        {
            for (D20Choice* ch = IterateCharChoices(prev, null); ch != null; ch = IterateCharChoices(ch, null))
            {
                if (ch->lose != null || ch->rule->retrain != 0)
                    return ch;
            }
            return null;
        }

        /// <summary>
        /// Choices still to be made (optional ones only with with_optional), and with illegal also
        /// the made ones whose selection is illegal.
        /// </summary>
        public D20Choice* IterateNeededChoices(D20Choice* prev, D20Type* type, Boolean illegal, Boolean with_optional)
        {
            for (D20Choice* ch = IterateCharChoices(prev, type); ch != null; ch = IterateCharChoices(ch, type))
            {
                if (Module1.ResolveChosenElement(ch) == null ? (with_optional || !ch->optional) : (illegal && !Module1.IsLegalChoice(ch)))
                    return ch;
            }
            return null;
        }

        // The score with every bonus, by index (Str, Con, Dex, Int, Wis, Cha).
        public uint score_value(uint index)
        {
            if (index >= character->score_count)
                return 0;
            return (uint)Module1.ComputeStatValue(this, null, Module1.FindStat(character, table, character->score_name[index], false), null);
        }

        // 0 for a stat the character does not have.
        public int GetCharStat(string name)
        {
            D20Stat* stat = Module1.FindStat(this, name, false);
            return (stat == null) ? 0 : Module1.ComputeStatValue(this, null, stat, null);
        }

        private List<KeyValuePair<string, int>> StatBonusList(string stat)
        {
            return Module1.StatBonuses(this, null, Module1.FindStat(this, stat, false));
        }

        // The bonuses of a stat, one per bonus type after stacking.
        public uint CharStatBonusCount(string stat)
        {
            return (uint)StatBonusList(stat).Count;
        }

        public string CharStatBonusName(string stat, uint index)
        {
            var list = StatBonusList(stat);
            return (index < list.Count) ? list[(int)index].Key : "";
        }

        public int CharStatBonus(string stat, uint index)
        {
            var list = StatBonusList(stat);
            return (index < list.Count) ? list[(int)index].Value : 0;
        }

        // The bonus of that type (any case), 0 when there is none.
        public int CharStatBonus(string stat, string type)
        {
            foreach (var bonus in StatBonusList(stat))
            {
                if (string.Equals(bonus.Key, type, StringComparison.OrdinalIgnoreCase))
                    return bonus.Value;
            }
            return 0;
        }

        // The adds of a stat that apply now, conditional ones included. Start from null.
        public D20StatAdd* IterateStatAdds(D20StatAdd* prev, string stat)
        {
            D20StatAdd* add;
            if (prev != null)
                add = prev->next;
            else
            {
                D20Stat* s = Module1.FindStat(this, stat, false);
                add = (s == null) ? null : s->adds;
            }
            while (add != null && !Module1.StatAddAppliesAtLevel(this, null, add))
                add = add->next;
            return add;
        }

        // The names of the character's stats; null starts, null ends.
        public string IterateCharStat(string prev)
        {
            D20Stat* stat = character->stats;
            if (prev != null)
            {
                D20Stat* at = Module1.FindStat(this, prev, false);
                while (stat != null && stat != at)
                    stat = stat->next;
                stat = (stat == null) ? null : stat->next;
            }
            return (stat == null) ? null : D20StatName(stat);
        }

        public string D20StatName(D20Stat* stat)
        {
            return new String(stat->name.text);
        }
    }
}
