/*
 * Extension helpers on the rules workspace turn character data into display strings and simple
 * checks. The saving-throw and resistance builders each start from a base stat value and then
 * append every conditional stat add that has a condition, joined with ", ". BuildResistancesString
 * relies on FormatResistString for the Resist/Vulnerable wording and on BuildConditionalString for
 * the conditional parts. BuildConditionalString in turn uses AbbrAbilScoreName when a stat add is
 * tied to an ability modifier.
 */
using D20RulesEngine;
using DataBinding;
using System;
using System.Text;

namespace RulesEngineCommon
{
    static public class BasicUtils
    {
        /// <summary>
        /// Returns the name of the first character element of the given type, or null when there is
        /// none; the loop body returns on its first pass, so it never advances past one element.
        /// </summary>
        public static unsafe string GetFirstOfStockType(this D20Workspace ws, D20Type* type)
        {
            CharElement* elem = null;
            while ((elem = ws.IterateCharElements(elem, type)) != null)
            {
                return ws.RulesElementName(elem);
            }
            return null;
        }

        /// <summary>
        /// True only when the "Magic Item Type" field is exactly "Orb", "Staff", "Rod" or "Wand"
        /// (case-sensitive); a missing field gives false.
        /// </summary>
        public static unsafe bool IsMagicImplement(this D20Workspace ws, RulesElement* elem)
        {
            var magicItemType = ws.RulesElementField(elem, "Magic Item Type");
            if (magicItemType == null
                || (magicItemType != "Orb"
                    && magicItemType != "Staff"
                    && magicItemType != "Rod"
                    && magicItemType != "Wand"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires both a stock Gear type and a name beginning with "Implement"; either check
        /// failing gives false.
        /// </summary>
        public static unsafe bool IsNonMagicImplement(this D20Workspace ws, RulesElement* elem)
        {
            if (ws.RulesElement_type(elem) != ws.StockTypeGear()
                || !ws.RulesElementName(elem).StartsWith("Implement"))
            {
                return false;
            }
            return true;
        }

        public static string BuildTempHpString(this D20Workspace ws)
        {
            return string.Empty;
        }

        /// <summary>
        /// The unconditional "Saving Throws" value comes first, and only when nonzero; conditional
        /// adds follow, each separated by ", ".
        /// </summary>
        public static unsafe string BuildSavingThrowString(this D20Workspace ws)
        {
            var s = string.Empty;
            var value = ws.GetCharStat("Saving Throws");
            if (value != 0)
            {
                s = value.BonusFormat() + " to all saving throws";
            }

            D20StatAdd* statAdd = null;
            while ((statAdd = ws.IterateStatAdds(statAdd, "Saving Throws")) != null)
            {
                var condition = ws.StatAddCondition(statAdd);
                int statVal = ws.StatAddValue(statAdd);
                // Zero and positive values read "bonus ", negatives "penalty "; a zero value never
                // reaches the output because of the check below.
                var plusMinus = (statVal > -1) ? ("bonus ") : ("penalty ");
                var type = ws.StatAddType(statAdd);
                if (string.Empty != type)
                {
                    type += " ";
                }

                // Adds with no condition are skipped here because their value is already part of
                // the base stat. For example, value -2, no type and condition "vs. poison" yields
                // the BonusFormat text of -2 followed by " penalty vs. poison".
                if (statVal != 0 && string.Empty != condition)
                {
                    if (string.Empty != s)
                    {
                        s += ", ";
                    }
                    s += statVal.BonusFormat() + " " + type + plusMinus + condition;
                }
            }
            return s;
        }

        /// <summary>
        /// Walks every character stat name from the start (null) and keeps those whose lower-cased
        /// name starts with "resist".
        /// </summary>
        public static string BuildResistancesString(this D20Workspace ws)
        {
            StringBuilder sb = new StringBuilder(string.Empty);
            string charStat = null;
            while ((charStat = ws.IterateCharStat(charStat)) != null)
            {
                if (charStat.ToLower().StartsWith("resist"))
                {
                    var statVal = ws.GetCharStat(charStat);
                    if (statVal != 0)
                    {
                        // The comma is prepended only when the builder already holds text, so the
                        // first entry has no leading separator.
                        sb.Append(FormatResistString(statVal, charStat, sb.Length > 0));
                    }
                    string condString = ws.BuildConditionalString(charStat, true);
                    if (!string.IsNullOrEmpty(condString))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(condString);
                    }
                }
            }
            return sb.ToString();
        }

        public static string BuildCurrentEffectsString(this D20Workspace ws)
        {
            return string.Empty;
        }


        /// <summary>
        /// Example: statVal -5, charStat "resist:fire", prepComma true gives ", Vulnerable 5 Fire".
        /// A positive value gives "Resist", and any value that is not positive, zero included,
        /// gives "Vulnerable".
        /// </summary>
        public static string FormatResistString(int statVal, string charStat, bool prepComma)
        {
            // With no ':' IndexOf returns -1, so the whole name is used from index 0.
            var startingIndex = charStat.IndexOf(':') + 1;
            var sb = prepComma ? ", " : string.Empty;
            sb += (statVal > 0) ? ("Resist ") : ("Vulnerable ");
            sb += Math.Abs(statVal).ToString() + " ";
            // Needs at least one character after the colon, or Substring throws.
            sb += charStat.Substring(startingIndex, 1).ToUpper();
            sb += charStat.Substring(startingIndex + 1);

            return sb;
        }

        /// <summary>
        /// Builds the conditional part of a stat from its stat adds, joining entries with ", " and
        /// ending each with its condition text. Adds with an empty condition are skipped.
        /// </summary>
        public static unsafe string BuildConditionalString(this D20Workspace ws, string statName, bool forResist)
        {
            D20StatAdd* statAdd = null;
            var description = string.Empty;
            while (null != (statAdd = ws.IterateStatAdds(statAdd, statName)))
            {
                var condition = ws.StatAddCondition(statAdd);
                int statVal = ws.StatAddValue(statAdd);

                if (string.Empty == condition) continue;

                if (string.Empty != description)
                {
                    description += ", ";
                }

                string s;

                var linkedStat = ws.StatAddLinked(statAdd);

                var start_or_space = forResist ? " " + statName : string.Empty;

                if (linkedStat != null)
                {
                    var linkedStatName = ws.D20StatName(linkedStat);
                    var linkedValue = ws.GetCharStat(linkedStatName);
                    // When the add uses the linked stat's ability modifier, the label becomes the
                    // short name plus " mod", e.g. "Wisdom" to "Wis mod", and the value becomes
                    // AbilityMod of the stat's value.
                    if (ws.StatAddAbilMod(statAdd))
                    {
                        linkedStatName = AbbrAbilScoreName(linkedStatName) + " mod";
                        linkedValue = ws.AbilityMod(linkedValue);
                    }
                    if (forResist)
                    {
                        s = FormatResistString(linkedValue, statName, false);
                    }
                    else
                    {
                        s = linkedValue.BonusFormat() + start_or_space + " " + statName;
                    }
                    // Linked stats whose names start with "_" get no parenthetical label.
                    if (!linkedStatName.StartsWith("_"))
                    {
                        s += " (" + linkedStatName + ")";
                    }
                }
                else
                {
                    if (forResist)
                    {
                        s = FormatResistString(statVal, statName, false);
                    }
                    else
                    {
                        s = statVal.BonusFormat() + start_or_space + " " + statName;
                    }
                }
                description += s + " " + condition;
            }
            return description;
        }

        /// <summary>
        /// Side effect: a missing or empty text string is first stored as "false". Only the exact,
        /// case-sensitive text "true" returns true.
        /// </summary>
        public static bool GetWorkspaceStringAsBool(this D20Workspace ws, string name)
        {
            var textString = ws.GetTextString(name);
            if (string.IsNullOrEmpty(textString))
            {
                ws.SetTextString(name, "false");
            }
            var val = ws.GetTextString(name);

            return val == "true";
        }

        /// <summary>
        /// Maps the six full ability names to three-letter forms; matching is case-sensitive and
        /// any other input is returned unchanged.
        /// </summary>
        public static string AbbrAbilScoreName(string score)
        {
            switch (score)
            {
                case "Strength":
                    return "Str";
                case "Constitution":
                    return "Con";
                case "Dexterity":
                    return "Dex";
                case "Intelligence":
                    return "Int";
                case "Wisdom":
                    return "Wis";
                case "Charisma":
                    return "Cha";
                default:
                    return score;
            }
        }
    }
}
