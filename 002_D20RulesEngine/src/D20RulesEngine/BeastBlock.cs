/*
 * Builds a beast companion's stat summary from a workspace and a rules element, and can write it
 * out as XML. Every value is a string property whose setter raises a change notification. The
 * constructor records BEAST_STRING as the block's companion type and then calls Update with the
 * workspace and category. Each private Set helper takes the same workspace and category pointer
 * and writes one or two properties, and most of them fall back to an empty string when the
 * category is null. ToXML reads the backing fields directly.
 */
using System;

namespace D20RulesEngine
{
    public partial class BeastBlock : CompanionStatBlock
    {
        // properties
        private string _id;
        private string _abilityscores;
        private string _beastpower;
        private string _beastpowertext;
        private string _size;
        private string _speed;
        private string _defenses;
        private string _armorclass;
        private string _willdefense;
        private string _reflexdefense;
        private string _fortitudedefense;
        private string _hitpoints;
        private string _surges;
        private string _attackbonus;
        private string _basicattack;
        private string _trainedskills;
        private string _damage;

        /// <summary>
        /// Writes a &lt;Beast&gt; element with thirteen child tags in a fixed order, using ChildTag
        /// to escape each value and indent it three spaces past indentString. For example, indent 2
        /// gives "  &lt;Beast&gt;" followed by lines such as "     &lt;ID&gt; ... &lt;/ID&gt;".
        /// </summary>
        public override string ToXML(int indent)
        {
            string indentString = Indent(indent);
            string xml = indentString + "<Beast>\n" +
                         ChildTag("ID", _id, indentString) +
                         ChildTag("AbilityScores", _abilityscores, indentString) +
                         ChildTag("BeastPower", _beastpower, indentString) +
                         ChildTag("BeastPowerText", _beastpowertext, indentString) +
                         ChildTag("Size", _size, indentString) +
                         ChildTag("Speed", _speed, indentString) +
                         ChildTag("Defenses", _defenses, indentString) +
                         ChildTag("HitPoints", _hitpoints, indentString) +
                         ChildTag("Surges", _surges, indentString) +
                         ChildTag("AttackBonus", _attackbonus, indentString) +
                         ChildTag("BasicAttack", _basicattack, indentString) +
                         ChildTag("TrainedSkills", _trainedskills, indentString) +
                         ChildTag("Damage", _damage, indentString) +
                         indentString + "</Beast>\n";
            return xml;
        }

        public static string COMPANION_NAME_TS;
        public static string COMPANION_APPEARANCE_TS;
        /// <summary>
        /// Unmanaged, null-terminated type name shared by every beast block. The constructor copies
        /// it into specificType, and GetCompanionStat reads it to build "type.stat" keys.
        /// </summary>
        public static unsafe char* BEAST_STRING;
        #region Properties
        /// <summary>
        /// All setters follow one pattern: store the value, then notify under the property's name.
        /// </summary>
        public string ID
        {
            get { return this._id; }
            set
            {
                this._id = value;
                OnPropertyChanged("ID");
            }
        }

        public string AbilityScores
        {
            get
            {
                return _abilityscores;
            }
            set
            {
                _abilityscores = value;
                OnPropertyChanged("AbilityScores");
            }
        }

        public string BeastPower
        {
            get
            {
                return _beastpower;
            }
            set
            {
                _beastpower = value;
                OnPropertyChanged("BeastPower");
            }
        }

        public string BeastPowerText
        {
            get
            {
                return _beastpowertext;
            }
            set
            {
                _beastpowertext = value;
                OnPropertyChanged("BeastPowerText");
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public string Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public string Defenses
        {
            get
            {
                return _defenses;
            }
            set
            {
                _defenses = value;
                OnPropertyChanged("Defenses");
            }
        }

        /// <summary>
        /// ArmorClass and the three named defenses raise notifications like the other properties,
        /// but ToXML does not write them; it writes only the combined Defenses tag.
        /// </summary>
        public string ArmorClass
        {
            get
            {
                return _armorclass;
            }
            set
            {
                _armorclass = value;
                OnPropertyChanged("ArmorClass");

            }
        }

        public string WillDefense
        {
            get
            {
                return _willdefense;
            }
            set
            {
                _willdefense = value;
                OnPropertyChanged("WillDefense");
            }
        }

        public string ReflexDefense
        {
            get
            {
                return _reflexdefense;
            }
            set
            {
                _reflexdefense = value;
                OnPropertyChanged("ReflexDefense");
            }
        }

        public string FortitudeDefense
        {
            get
            {
                return _fortitudedefense;
            }
            set
            {
                _fortitudedefense = value;
                OnPropertyChanged("FortitudeDefense");
            }
        }

        public string HitPoints
        {
            get
            {
                return _hitpoints;
            }
            set
            {
                _hitpoints = value;
                OnPropertyChanged("HitPoints");
            }
        }

        public string Surges
        {
            get
            {
                return _surges;
            }
            set
            {
                _surges = value;
                OnPropertyChanged("Surges");
            }
        }

        public string AttackBonus
        {
            get
            {
                return _attackbonus;
            }
            set
            {
                _attackbonus = value;
                OnPropertyChanged("AttackBonus");
            }
        }

        public string BasicAttack
        {
            get
            {
                return _basicattack;
            }
            set
            {
                _basicattack = value;
                OnPropertyChanged("BasicAttack");
            }
        }

        public string TrainedSkills
        {
            get
            {
                return _trainedskills;
            }
            set
            {
                _trainedskills = value;
                OnPropertyChanged("TrainedSkills");
            }
        }

        public string Damage
        {
            get
            {
                return _damage;
            }
            set
            {
                _damage = value;
                OnPropertyChanged("Damage");
            }
        }
        #endregion
        // constructor and helper functions
        private unsafe void SetAbilityScores(D20Workspace ws, RulesElement* category)
        {
            AbilityScores =
                "Strength: " + ws.BeastAbilityScore(0) +
                ", Constitution: " + ws.BeastAbilityScore(1) +
                ", Dexterity: " + ws.BeastAbilityScore(2) +
                ", Intelligence: " + ws.BeastAbilityScore(3) +
                ", Wisdom: " + ws.BeastAbilityScore(4) +
                ", Charisma: " + ws.BeastAbilityScore(5);
        }

        /// <summary>
        /// Splits the element's "Power" field at its first colon. "Bite: 2d6" gives BeastPower
        /// "Bite:" and BeastPowerText " 2d6". A field with no colon gives an empty title and the
        /// whole field as text.
        /// </summary>
        private unsafe void SetBeastPower(D20Workspace ws, RulesElement* category)
        {
            string full = (category == null) ? "" : ws.RulesElementField(category, "Power");
            if (full == "")
            {
                // A null category or an empty field ends the method here, and BeastPowerText keeps
                // whatever value it already held.
                BeastPower = null;
                return;
            }
            int split = full.IndexOf(':');
            string title;
            string text;
            if (split == -1)
            {
                title = "";
                text = full;
            }
            else
            {
                // Taking split + 1 characters keeps the colon in the title, and the text begins
                // right after it, so a space following the colon stays at the front of the text.
                title = full.Substring(0, split + 1);
                text = full.Substring(split + 1);
            }
            BeastPower = title;
            BeastPowerText = text;
        }

        private unsafe void SetSize(D20Workspace ws, RulesElement* category)
        {
            // Clearing first means a null category leaves an empty size instead of a stale one;
            // with a valid category the property is set, and notified, twice.
            Size = "";
            if (category == null)
                return;
            Size = ws.RulesElementField(category, "Size");
        }

        /// <summary>
        /// The category is checked only for null; the damage text itself comes from the workspace
        /// and does not use the element.
        /// </summary>
        private unsafe void SetDamage(D20Workspace ws, RulesElement* category)
        {
            Damage = "";
            if (category == null)
                return;
            Damage = ws.BeastDamage();
        }

        /// <summary>
        /// Splits the "Trained Skills" field on commas, trims each piece, looks it up as a skill
        /// element, and collects the names of the skills found.
        /// </summary>
        private unsafe void SetTrainedSkills(D20Workspace ws, RulesElement* category)
        {
            TrainedSkills = "";
            if (category == null)
                return;
            string answer = "";
            string[] split = ws.RulesElementField(category, "Trained Skills").Split(',');
            for (int skill = 0; skill < split.Length; skill++)
            {
                RulesElement* element = ws.FindRulesElement(split[skill].Trim(), ws.StockTypeSkill());
                // A name that does not match a skill element is skipped without raising an error.
                if (element == null)
                    continue;
                if (skill > 0)
                    answer += ", ";
                answer += ws.RulesElementName(element);
            }
            TrainedSkills = answer;
        }

        /// <summary>
        /// specificType is set before Update runs, so any stat lookup that Update makes through
        /// GetCompanionStat already uses the beast type prefix.
        /// </summary>
        public unsafe BeastBlock(D20Workspace ws, RulesElement* category)
        {
            specificType = BEAST_STRING;
            this.Update(ws, category);
        }
    }
}
