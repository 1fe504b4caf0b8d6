/*
 * Base class for a bindable card control that shows one power or item taken from the rules
 * workspace. Each display property raises PropertyChanged through OnPropertyChanged when set, so
 * bound UI follows the values that subclasses fill in during their Update and UpdateData
 * overrides. UpdatePowerCard copies keywords, action type and source from the referenced rules
 * element. BuildSpecificsString turns the element's other key/value pairs into card text, skipping
 * excluded keys. Helper methods shorten action-type and book names and pick the largest font size
 * at which detail text fits the card.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using D20RulesEngine;

namespace CharTracker
{
    public abstract class PowerCard : UserControl, INotifyPropertyChanged
    {
        public const int CardWidthPixels = 242;
        public const int CardHeightPixels = 328;

        /// <summary>
        /// Native pointer into the workspace's rules data. It is null for blank cards, in which
        /// case UpdatePowerCard clears the card's fields instead of reading them.
        /// </summary>
        protected unsafe RulesElement* _rulesElem = null;
        protected bool _inSpellbook = false;
        protected D20Workspace _workspace;
        protected CharacterSheetDisplay _parent;

        public ObservableCollection<RoutedCommand> ValidCommands { get; private set; }

        /// <summary>
        /// Keys left out of BuildSpecificsString output for powers. They are stored lowercase
        /// because that method compares against key.ToLower(), so matching ignores the case of the
        /// element's keys.
        /// </summary>
        public List<string> lPowerExcludes = new List<string>
        {
            RULE.POWER_TYPE.ToLower(),
            RULE.POWER_USAGE.ToLower(),
            RULE.CLASS.ToLower(),
            RULE.LEVEL.ToLower(),
            RULE.KEYWORDS.ToLower(),
            RULE.ACTION_TYPE.ToLower(),
            RULE.ATTACK_TYPE.ToLower(),
            RULE.TARGET.ToLower(),
            RULE.TARGETS.ToLower(),
            RULE.DISPLAY.ToLower()
        };

        /// <summary>
        /// Item counterpart of lPowerExcludes, lowercased for the same case-insensitive match.
        /// </summary>
        public List<string> lItemExcludes = new List<string>
        {
            RULE.LEVEL.ToLower(),
            RULE.GOLD.ToLower(), 
            RULE.ENHANCEMENT.ToLower(),
            RULE.MAGIC_ITEM_TYPE.ToLower(),
            RULE.CRITICAL.ToLower(),
            RULE.WEAPON.ToLower(),
            RULE.ARMOR.ToLower(),
            RULE.PROPERTY.ToLower(),
            RULE.KEY_ABILITY.ToLower(),
            RULE.INTERNAL_ONLY.ToLower(),
            RULE.WEAPON_EQUIV.ToLower(),
            RULE.ENCHANT_EQUIV.ToLower(),
            RULE.GRANTED_POWERS.ToLower()
        };

        protected List<string> _cardExcludes;

        #region Internal Variables
        protected string _powerName           = string.Empty;
        protected string _powerNameSubText    = string.Empty;
        protected string _powerType           = string.Empty;
        protected string _keywords            = string.Empty;
        protected string _action              = string.Empty;
        protected string _powerDetails        = string.Empty;
        protected string _powerDetailsFontSize= string.Empty;
        protected string _level               = string.Empty;
        protected string _page                = string.Empty;
        protected string _borderColor      = string.Empty;
        protected string _linerColor          = string.Empty;
        protected bool _used                  = false;
        protected bool _checkedAtWill         = false;
        protected bool _checkedEncounter      = false;
        protected bool _checkedDaily          = false;
        #endregion

        /// <summary>
        /// Registers the Customize binding on this control, so the command reaches
        /// Customize_Executed when raised from within the card. _inSpellbook starts false and is
        /// set only by the overload that takes the book flag.
        /// </summary>
        public unsafe PowerCard(CharacterSheetDisplay parent, RulesElement* rulesElem, string type)
        {
            _parent = parent;
            _workspace = parent.Workspace;
            _rulesElem = rulesElem;
            Type = type;
            _inSpellbook = false;
            this.CommandBindings.Add(new CommandBinding(Customize, Customize_Executed));
            ValidCommands = new ObservableCollection<RoutedCommand>();
        }

        public unsafe PowerCard(CharacterSheetDisplay parent, RulesElement* rulesElem, string type, bool book)
            : this(parent, rulesElem, type)
        {
            _inSpellbook = book;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        // WPF bindable variables
        #region Accessors & Mutators

        public string Type { get; private set; }
        public string InternalId { get; protected set; }
        
        public string PowerName
        {
            get { return _powerName; }
            set
            {
                _powerName = value;
                OnPropertyChanged("PowerName");
            }
        }

        public string PowerNameSubText
        {
            get { return _powerNameSubText; }
            set
            {
                _powerNameSubText = value;
                OnPropertyChanged("PowerNameSubText");
            }
        }

        public string PowerType
        {
            get { return _powerType; }
            set
            {
                _powerType = value;
                OnPropertyChanged("PowerType");
            }
        }

        public string Keywords
        {
            get { return _keywords; }
            set
            {
                _keywords = value;
                OnPropertyChanged("Keywords");
            }
        }

        public bool Used
        {
            get { return _used; }
            set
            {
                _used = value;
                OnPropertyChanged("Used");
            }
        }

        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                OnPropertyChanged("Action");
            }
        }

        public string PowerDetails
        {
            get { return _powerDetails; }
            set
            {
                _powerDetails = value;
                OnPropertyChanged("PowerDetails");
            }
        }

        public string PowerDetailsFontSize
        {
            get { return _powerDetailsFontSize; }
            set
            {
                _powerDetailsFontSize = value;
                OnPropertyChanged("PowerDetailsFontSize");
            }
        }

        public string Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
            }
        }

        public string Page
        {
            get
            {
                return _page;
            }
            set
            {
                _page = value;
                OnPropertyChanged("Page");
            }
        }
        
        public string BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }

        public string LinerColor
        {
            get
            {
                return _linerColor;
            }
            set
            {
                _linerColor = value;
                OnPropertyChanged("LinerColor");
            }
        }

        public bool CheckedAtWill
        {
            get { return _checkedAtWill; }
            set
            {
                _checkedAtWill = value;
                OnPropertyChanged("CheckedAtWill");
            }
        }

        public bool CheckedEncounter
        {
            get { return _checkedEncounter; }
            set
            {
                _checkedEncounter = value;
                OnPropertyChanged("CheckedEncounter");
            }
        }

        public bool CheckedDaily
        {
            get { return _checkedDaily; }
            set
            {
                _checkedDaily = value;
                OnPropertyChanged("CheckedDaily");
            }
        }
        #endregion

        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public static readonly RoutedCommand Customize = new RoutedCommand("Customize", typeof(PowerCard));
        /// <summary>
        /// Does nothing in the base class; subclasses override it to react to the Customize
        /// command.
        /// </summary>
        public virtual void Customize_Executed(object sender, RoutedEventArgs e){}

        protected abstract string GetInternalId();

        public abstract void Update();
        /// <summary>
        /// With setPage false the existing Page value is left untouched; the parameterless overload
        /// always refreshes it.
        /// </summary>
        protected unsafe void UpdatePowerCard(bool setPage)
        {
            if (null != _rulesElem)
            {
                Keywords = _workspace.RulesElementField(_rulesElem, RULE.KEYWORDS);

                Action = GetAbbreivatedActionTypeString(
                    _workspace.RulesElementField(_rulesElem, RULE.ACTION_TYPE));

                if (setPage)
                {
                    Page = GetAbbreviatedBookString(_workspace.RulesElementSource(_rulesElem));
                }
            }
            else
            {
                Keywords = "";
                Action = "";
                if (setPage)
                    Page = "";
            }
        }

        protected void UpdatePowerCard()
        {
            UpdatePowerCard(true);
        }
        public abstract void UpdateData(bool book);

        /// <summary>
        /// Appends to start one entry for each specific of elem whose key is not in excludes,
        /// mostly as "Key: value" lines, and returns the combined text.
        /// </summary>
        public unsafe string BuildSpecificsString(RulesElement* elem, List<string> excludes, string start)
        {
            string formattedItemDetails = start;

            for (int i=0; i < _workspace.RulesElementSpecificCount(elem); ++i)
            {
                string key = _workspace.RulesElementSpecificField(elem, i);

                if (excludes.Contains(key.ToLower()))
                    continue;

                // Scans all specifics for another entry with the same key; with n specifics this
                // costs up to n times n field reads.
                bool hasDuplicates = false;
                int j = 0;
                for (j = 0; j < _workspace.RulesElementSpecificCount(elem); ++j)
                {
                    if (i != j && _workspace.RulesElementSpecificField(elem, j) == key)
                    {
                        hasDuplicates = true;
                        break;
                    }
                }
                
                // Use the value specified in the spec. instead of the base rules element key=value pair.
                // This is because of special keys like "races", etc have entries added to the specifics, but are bulk encoded 
                // by their set def key name.
                string value = hasDuplicates ? _workspace.RulesElementSpecificValue(elem, i) : _workspace.RulesElementField(elem, key);

                // A specific whose value is empty adds nothing, not even its key.
                if (string.Empty == value)
                    continue;

                // Table values are added without the key or a trailing newline: the tags are
                // removed and tabs become " : ", so "A\tB" renders as "A : B".
                if (value.Contains("<table>"))
                {
                    value = value.Replace("<table>", "");
                    value = value.Replace("</table>", "");
                    value = value.Replace("\t", " : ");
                    formattedItemDetails += value;
                    continue;
                }

                // Reformat the multi-line values to preserve rulebook formating.
                int multiLineValIndex;
                string multiLineValue = string.Empty;
                // Only the first carriage return is a split point; the remainder keeps its own
                // line breaks as they are.
                if (-1 != (multiLineValIndex = value.IndexOf('\r')))
                {
                    // For multiline values:
                    // the first line will go on the same line as the key,
                    // the second and later lines will start on their own lines
                    multiLineValue = value.Substring(multiLineValIndex + 1);
                    value = value.Substring(0, multiLineValIndex);
                }

                // Capitalize first letter of keyword.
                string formattedKey = key.Substring(0,1).ToUpper() + key.Substring(1);
                // The capitalisation above needs a key at least one character long. For example,
                // key "effect" with value "Slide 1" yields "Effect: Slide 1" followed by a
                // newline.
                formattedItemDetails += formattedKey + ": " + value + "\n";
                if (string.Empty != multiLineValue)
                {
                    formattedItemDetails += multiLineValue + "\n";
                }
            }
            
            return formattedItemDetails;
        }

        /// <summary>
        /// Returns empty for null or empty input. "Immediate" is shortened to "Imm" first, then any
        /// text containing "Standard" or "Minor" collapses to just that word. So "Immediate
        /// Reaction" becomes "Imm Reaction" and "Standard Action" becomes "Standard".
        /// </summary>
        public string GetAbbreivatedActionTypeString(string strActionType)
        {
            if ((null == strActionType) || (string.Empty == strActionType))
                return string.Empty;
            string retVal = strActionType.Replace("Immediate", "Imm");
            if (retVal.Contains("Standard"))
            {
                return "Standard";
            }
            if (retVal.Contains("Minor"))
            {
                return "Minor";
            }
            return retVal;
        }

        public string GetAbbreviatedBookString(string strBookName)
        {
            if ((null == strBookName) || (string.Empty == strBookName))
                return string.Empty;

            string retVal = string.Empty;
            // A name containing "Magazine" keeps its first word plus the first run of digits, so
            // "Foo Magazine 12" gives "Foo 12". When the pattern does not match, the name is kept
            // whole.
            if (strBookName.Contains("Magazine"))
            {
                Match match = Regex.Match(strBookName, @"^(.*?)\s.*?(\d+)");
                if (match.Success)
                {
                    retVal = match.Groups[1].Value + " " + match.Groups[2].Value;
                }
                else
                {
                    retVal = strBookName;
                }
            }
            else
            {
                // grab the first character of every word, ignoring the first word
                Regex rx = new Regex(@"\s(\w)", RegexOptions.Compiled);
                MatchCollection matches = rx.Matches(strBookName);
                foreach (Match m in matches)
                {
                    retVal += m.Groups[1].Value;
                }

                // A one-word name has no matches and is returned unchanged. Otherwise the first
                // letter is prepended and the result uppercased, so "Arcane power book 3" yields
                // "APB3".
                if (string.Empty == retVal)
                {
                    retVal = strBookName;
                }
                else
                {
                    // add in the first letter of the first word, caps into the final string
                    retVal = strBookName.Substring(0, 1) + retVal;
                    retVal = retVal.ToUpper();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the rules-element name of the first character element the iterator yields for
        /// type, or empty when there is none; the loop body returns on its first pass.
        /// </summary>
        public unsafe string GetStockTypeString(D20Type* type)
        {
            CharElement* iterator = null;
            while (null != (iterator = _workspace.IterateCharElements(iterator, type)))
            {
                return _workspace.RulesElementName(iterator);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns, as a string, a font size at which detailText fits within height. A cheap row
        /// estimate at about 42 characters per row is tried first. Only when that estimate suggests
        /// the text may not fit is a TextBlock laid out and shrunk in 0.5-point steps.
        /// </summary>
        public string GetLargestFontSize(string detailText, int width, int height, int padding, int startFontSize)
        {
            string detailTextCopy = detailText.Replace("\r", "\n");

            // estimate the size based on the number of characters.

            int rowCountEstimate = 0;
            int lineStart = 0;
            int foundIndex = 0;
            while (-1 < (foundIndex = detailTextCopy.IndexOf("\n", foundIndex)))
            {
                // Each newline-terminated segment counts as its length divided by 42, plus one
                // row. A 100-character line counts as 100/42 + 1 = 3 rows.
                rowCountEstimate += (foundIndex - lineStart) / 42 + 1;
                foundIndex++;
                lineStart = foundIndex;
            }

            // Text with no newline at all is estimated from its total length instead; 130
            // characters give 3 rows.
            if ((-1 == foundIndex) && (lineStart == 0))
            {
                rowCountEstimate += detailTextCopy.Length / 42;
            }

            // Rows assume a line height of 1.3 times the font size. With height 300 and
            // startFontSize 10 the limit is 300/13, about 23.1, so an estimate of 23 rows or fewer
            // keeps size 10.
            if (rowCountEstimate < (height / (startFontSize * 1.3)))
            {
                return startFontSize.ToString();
            }

            double fontSize = (double)startFontSize;

            TextBlock sizeCheckBlock = new TextBlock();
            sizeCheckBlock.Text = detailTextCopy;
            sizeCheckBlock.Padding = new Thickness(padding);
            sizeCheckBlock.Width = width;
            sizeCheckBlock.TextWrapping = TextWrapping.Wrap;
            sizeCheckBlock.FontSize = fontSize;
            // Arranging and updating layout gives the detached TextBlock an ActualHeight to
            // measure at the fixed width with wrapping.
            sizeCheckBlock.Arrange(new Rect());
            sizeCheckBlock.UpdateLayout();

            while (sizeCheckBlock.ActualHeight > height)
            {
                fontSize -= .5;
                // Shrinking stops once the size drops below 4.5. Starting from 10, this returns
                // "4" whether or not the text fits at that size.
                if (fontSize < 4.5)
                {
                    return fontSize.ToString();
                }
                sizeCheckBlock.FontSize = fontSize;
                sizeCheckBlock.UpdateLayout();
            }
            return fontSize.ToString();
        }

        public abstract XElement GetLayoutXml();
    }
}
