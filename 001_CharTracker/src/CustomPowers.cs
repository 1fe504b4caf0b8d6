// this file contains the action point, basic and utility card classes, they are short enough that there is
// no point in making separate files for them.

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using DataBinding;
using RulesEngineCommon;

using D20RulesEngine;

namespace CharTracker
{
    /// <summary>
    /// Fixed-text card. Nothing is read from the character, and the action point count is always
    /// shown as 1.
    /// </summary>
    public class ActionPointCard : PowerCard
    {
        protected string _actionPoints = String.Empty;

        public unsafe ActionPointCard(CharacterSheetDisplay parent)
            : base(parent, String.Empty, false)
        {
            InternalId = this.GetInternalId();
            IsSpecialCard = true;

            Update();
        }

        /// <summary>
        /// Fixed id; the arguments are ignored.
        /// </summary>
        protected override unsafe string GetInternalId(params RulesElement*[] rulesElemArray)
        {
            return "ActionPointCard";
        }

        public string ActionPoints
        {
            get { return _actionPoints; }
            set { _actionPoints = value; OnPropertyChanged("ActionPoints"); }
        }

        public override void UpdateData(bool book)
        {
            // nothing to do
        }

        public override void Update()
        {
            this.BorderColor = "DarkRed";
            this.LinerColor = "#ddbbbb";

            this.PowerType = "Encounter Special".ToUpper();
            this.PowerName = "Action Point";
            this.Page = "PH";

            this.PowerDetails = "You start with 1 action point. When you reach a milestone, you gain 1 more.\n\n" +
                "Once per encounter, you can spend 1 action point. You exchange it for an extra action: standard, move, or " +
                "minor. It's a free action to spend a point. You can do so only on your turn and never during a surprise " +
                "round. Some class features and paragon path features give you or an ally a bonus for spending an action " +
                "point to gain an extra action.\n\n" +
                "Some feats and paragon path features require that you spend action points to use them. Regardless of how " +
                "you spend a point, you can spend only 1 between short rests.\n\n" +
                "After an extended rest, you have 1 action point again, even if you had a different number before the " +
                "extended rest.";

            this.ActionPoints = "1";
        }
    }

    /// <summary>
    /// Attack power card. Attack bonus, defense and target come from the rules element, with
    /// fallbacks to alternate field names.
    /// </summary>
    public class PowerCardBasic : PowerCardPower
    {
        protected string _attack = String.Empty;
        protected string _defense = String.Empty;
        protected string _target = String.Empty;

        public unsafe PowerCardBasic(CharacterSheetDisplay parent, D20RulesEngine.RulesElement* rulesElem, string type, bool book)
            : base(parent, rulesElem, type, book)
        {
            Update();
        }

        public string Attack
        {
            get { return _attack; }
            set { _attack = value; OnPropertyChanged("Attack"); }
        }

        public string Defense
        {
            get { return _defense; }
            set { _defense = value; OnPropertyChanged("Defense"); }
        }

        public string Target
        {
            get { return _target; }
            set { _target = value; OnPropertyChanged("Target"); }
        }

        public override unsafe void Update()
        {
            if (_rulesElem != null)
            {
                D20RulesEngine.D20PowerStats stats = _workspace.PowerStats(null , _rulesElem);
                string hitText = _workspace.RulesElementField(_rulesElem, "Hit");
                string attackText = _workspace.RulesElementField(_rulesElem, "Attack");
                // I've seen sword burst power use Primary Attack, other cards, or be missing...
                if (String.IsNullOrEmpty(attackText))
                {
                    attackText = _workspace.RulesElementField(_rulesElem, "Primary Attack");
                }
                // Attack and defense are shown only when the engine returns stats and the power
                // has a Hit line; otherwise both are blanked.
                if (stats != null && !String.IsNullOrEmpty(hitText))
                {
                    this.Attack = stats.attack.ToString();
                    this.Defense = ParseDefenseString(stats.defense, attackText);
                }
                else
                {
                    this.Attack = this.Defense = String.Empty;
                }

                this.Target = String.Empty;
               
                // Fields are tried in the order Target, Primary Target, Targets. The first
                // non-empty one is shown; if all are empty, the target stays empty.
                string target = _workspace.RulesElementField(_rulesElem, "Target");
                // Different cards use primary target, no longer have "all enemies" or something.
                if (String.IsNullOrEmpty(target))
                {
                    target = _workspace.RulesElementField(_rulesElem, "Primary Target");
                }
                // maybe not "all enemies in range 10 in a 5 burst" but "2 creatures"
                if (String.Empty == target)
                {
                    target = _workspace.RulesElementField(_rulesElem, "Targets");
                }

                if (String.Empty != target)
                {
                    this.Target = target;
                }
            }
            else
            {
                this.Attack = this.Defense = this.Target = String.Empty;
            }

            UpdatePowerCardPower();
        }

        /// <summary>
        /// Returns a short single defense, "*" when the attack text names different defenses, or an
        /// empty string when it names none. Example: "Str vs. AC (primary target), Str vs. Reflex
        /// (secondary target)" gives "*".
        /// </summary>
        public string ParseDefenseString(string defStr, string atkStr)
        {
            // some defenses are "Fortitude" etc. they can be "Fortitude or Reflex" (in old days it was only possible
            // to have one defense, we should've guessed that Defenses could be multiples: 
            // Burning Darts -- "vs. AC (primary target), vs. Reflex (secondary target)")

            // first, make sure it's not multiple
            defStr = GetAbbreviatedDefenseString(defStr);
            // single, so return it
            if (defStr.Length < 8)
            {
                return defStr;
            }

            // then check to see if we can break them apart
            // if they are the same, remove from the list
            Regex r = new Regex(@"vs\.\s+(\w+)", RegexOptions.Compiled);
            // Reaching here means the defense text has 8 or more characters. Every abbreviated
            // single name (AC, Fort, Ref, Reflex, Will) is shorter, so text such as "Fortitude or
            // Reflex", which passes through unmapped, is resolved from the "vs." phrases instead.
            MatchCollection mc = r.Matches(atkStr);
            string commonDef = String.Empty;

            foreach (Match m in mc)
            {
                GroupCollection gc = m.Groups;
                if (gc.Count > 0 && !String.IsNullOrEmpty(gc[1].Value))
                {
                    if (String.IsNullOrEmpty(commonDef))
                    {
                        commonDef = gc[1].Value;
                    }
                    else if (gc[1].Value != commonDef)
                    {
                        return "*";
                    }
                }
            }
            return GetAbbreviatedDefenseString(commonDef);
        }

        /// <summary>
        /// Maps full defense names to short forms; Reflex becomes Ref only when shortReflex is set.
        /// Any other string, including text naming several defenses, comes back unchanged, and
        /// ParseDefenseString's length test relies on that.
        /// </summary>
        public static string GetAbbreviatedDefenseString(string defStr, bool shortReflex)
        {
            if (String.IsNullOrEmpty(defStr))
            {
                return String.Empty;
            }

            if ("AC" == defStr ||
                "Fort" == defStr ||
                "Ref" == defStr ||
                "Will" == defStr)
            {
                return defStr;
            }

            if ("Fortitude" == defStr)
            {
                return "Fort";
            }

            if ("Reflex" == defStr)
            {
                return shortReflex ? "Ref" : "Reflex";
            }

            if ("Willpower" == defStr)
            {
                return "Will";
            }
           
            // if nothing else, it's AC
            return defStr;
        }

        /// <summary>
        /// Keeps Reflex spelled out.
        /// </summary>
        public static string GetAbbreviatedDefenseString(string defStr)
        {
            return GetAbbreviatedDefenseString(defStr, false);
        }
    }

    public class PowerCardUtility : PowerCardPower
    {
        public unsafe PowerCardUtility(CharacterSheetDisplay parent, D20RulesEngine.RulesElement* rulesElem, string type, bool book)
            : base(parent, rulesElem, type, book)
        {
            // some utility powers can hit a single target, but they themselves have no target
            // so these will be set to "-" by default, but if we find a target field, we want
            // to show target on the card.
            _cardExcludes.Remove("Targets".ToLower());
            _cardExcludes.Remove("Target".ToLower());

            Update();
        }

        // override resets what is shown in power specific rectangles.
        public override unsafe void Update()
        {
            // These flags are cleared first so a changed usage never leaves an old box checked.
            // Only an exact "At-Will", "Encounter" or "Daily" matches; any other usage, or a null
            // element, leaves all three unchecked.
            this.CheckedAtWill = this.CheckedEncounter = this.CheckedDaily = false;
            string bind;
            if (_rulesElem != null)
            {
                bind = _workspace.RulesElementField(_rulesElem, "Power Usage"); 
                if (bind == "At-Will")
                {
                    this.CheckedAtWill = true;
                }
                else if (bind == "Encounter")
                {
                    this.CheckedEncounter = true;
                }
                else if (bind == "Daily")
                {
                    this.CheckedDaily = true;
                }
            }

            UpdatePowerCardPower();
        }
    }
}
