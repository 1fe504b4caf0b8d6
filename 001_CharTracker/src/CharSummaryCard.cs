/*
 * Builds a character summary card from the rules-engine workspace and exposes each value as a
 * bindable string property. The constructor sets a constant id, marks the card special and runs
 * Update. Update reads the name, player, race, class, level, hit points, defenses, speed,
 * initiative, the six ability scores and the passive skills from the workspace. It stores each one
 * through its property setter, which raises a change notification, and then calls UpdatePowerCard.
 * UpdateData ignores its flag, so the card's content depends only on what Update reads.
 */
using System;
using System.Windows;
using D20RulesEngine;
using DataBinding;
using RulesEngineCommon;

namespace CharTracker
{
    public class CharSummaryCard : PowerCard
    {
        /// <summary>
        /// Each field starts empty and is replaced by Update with display text that is already
        /// formatted, not a number.
        /// </summary>
        protected string _charName = String.Empty;
        protected string _playerName = String.Empty;
        protected string _race = String.Empty;
        protected string _class = String.Empty;
        protected string _hitPoints = String.Empty;
        protected string _ac = String.Empty;
        protected string _speed = String.Empty;
        protected string _initBonus = String.Empty;
        protected string _strScore = String.Empty;
        protected string _conScore = String.Empty;
        protected string _dexScore = String.Empty;
        protected string _intScore = String.Empty;
        protected string _wisScore = String.Empty;
        protected string _chaScore = String.Empty;
        protected string _fort = String.Empty;
        protected string _reflex = String.Empty;
        protected string _will = String.Empty;
        protected string _perception = String.Empty;
        protected string _insight = String.Empty;

        /// <summary>
        /// InternalId and IsSpecialCard are set before Update runs, so both are in place when
        /// UpdatePowerCard is reached; the base receives an empty string as its second argument.
        /// </summary>
        public unsafe CharSummaryCard(CharacterSheetDisplay parent) : base(parent, String.Empty)
        {
            InternalId = GetInternalId();
            IsSpecialCard = true;

            Update();
        }

        /// <summary>
        /// Ignores the rules-element pointers it is given and returns the same constant, so every
        /// instance of this card shares one id.
        /// </summary>
        protected override unsafe string GetInternalId(params RulesElement*[] rulesElemArray)
        {
            return "CharSummaryCard";
        }

        /// <summary>
        /// Each setter stores the value and raises OnPropertyChanged with a name that must match
        /// the property name for bindings on that property to see the change.
        /// </summary>
        public string CharName
        {
            get { return _charName; }
            set { _charName = value; OnPropertyChanged("CharName"); }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; OnPropertyChanged("PlayerName"); }
        }

        public string Race
        {
            get { return _race; }
            set { _race = value; OnPropertyChanged("Race"); }
        }

        public string Class
        {
            get { return _class; }
            set { _class = value; OnPropertyChanged("Class"); }
        }

        public string HitPoints
        {
            get { return _hitPoints; }
            set { _hitPoints = value; OnPropertyChanged("HitPoints"); }
        }

        public string AC
        {
            get { return _ac; }
            set { _ac = value; OnPropertyChanged("AC"); }
        }

        public string Speed
        {
            get { return _speed; }
            set { _speed = value; OnPropertyChanged("Speed"); }
        }

        public string InitBonus
        {
            get { return _initBonus; }
            set { _initBonus = value; OnPropertyChanged("InitBonus"); }
        }

        public string StrScore
        {
            get { return _strScore; }
            set { _strScore = value; OnPropertyChanged("StrScore"); }
        }

        public string ConScore
        {
            get { return _conScore; }
            set { _conScore = value; OnPropertyChanged("ConScore"); }
        }

        public string DexScore
        {
            get { return _dexScore; }
            set { _dexScore = value; OnPropertyChanged("DexScore"); }
        }

        public string IntScore
        {
            get { return _intScore; }
            set { _intScore = value; OnPropertyChanged("IntScore"); }
        }

        public string WisScore
        {
            get { return _wisScore; }
            set { _wisScore = value; OnPropertyChanged("WisScore"); }
        }

        public string ChaScore
        {
            get { return _chaScore; }
            set { _chaScore = value; OnPropertyChanged("ChaScore"); }
        }

        public string Fort
        {
            get { return _fort; }
            set { _fort = value; OnPropertyChanged("Fort"); }
        }

        public string Reflex
        {
            get { return _reflex; }
            set { _reflex = value; OnPropertyChanged("Reflex"); }
        }

        public string Will
        {
            get { return _will; }
            set { _will = value; OnPropertyChanged("Will"); }
        }

        public string Perception
        {
            get { return _perception; }
            set { _perception = value; OnPropertyChanged("Perception"); }
        }

        public string Insight
        {
            get { return _insight; }
            set { _insight = value; OnPropertyChanged("Insight"); }
        }

        /// <summary>
        /// The summary keeps no spellbook state, so the book flag is ignored and the fields change
        /// only through Update.
        /// </summary>
        public override void UpdateData(bool book)
        {
            // do nothing
        }

        public override unsafe void Update()
        {
            BorderColor = "Purple";
            LinerColor = "#ff99ff";
            
            // The type label is upper-cased at run time, giving "PLAY DATA", and the details body
            // is cleared because this card shows only the stat fields.
            PowerType = "Play Data".ToUpper();
            PowerDetails = String.Empty;

            CharName = _workspace.GetTextString("Name");
            PlayerName = _workspace.GetTextString("Player");
            // Race and class come from the workspace's stock types and pass through
            // GetStockTypeString to become text; Level is an inherited card field filled alongside
            // them.
            Race = GetStockTypeString(_workspace.StockTypeRace());
            Class = GetStockTypeString(_workspace.StockTypeClass());
            Level = _workspace.Level().ToString();
            HitPoints = _workspace.GetCharStat("Hit Points").ToString();
            AC = _workspace.GetCharStat("AC").ToString();
            Speed = _workspace.GetCharStat("Speed").ToString();
            // Initiative is the only stat formatted as a signed bonus through BonusFormat; every
            // other stat is a plain ToString of its number.
            InitBonus = GeneralHelpers.BonusFormat(_workspace.GetCharStat("Initiative"));
            // score_value is read by position: indices 0 through 5 are taken here as Strength,
            // Constitution, Dexterity, Intelligence, Wisdom and Charisma, so a changed index puts
            // a score under the wrong label.
            StrScore = _workspace.score_value(0).ToString();
            ConScore = _workspace.score_value(1).ToString();
            DexScore = _workspace.score_value(2).ToString();
            IntScore = _workspace.score_value(3).ToString();
            WisScore = _workspace.score_value(4).ToString();
            ChaScore = _workspace.score_value(5).ToString();
            Fort = _workspace.GetCharStat("Fortitude Defense").ToString();
            Reflex = _workspace.GetCharStat("Reflex Defense").ToString();
            Will = _workspace.GetCharStat("Will Defense").ToString();
            Perception = _workspace.GetCharStat("Passive Perception").ToString();
            Insight = _workspace.GetCharStat("Passive Insight").ToString();

            // UpdatePowerCard runs last, so it sees every field set above.
            UpdatePowerCard();
        }
    }
}
