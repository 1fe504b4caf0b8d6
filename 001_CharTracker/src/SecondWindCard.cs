/*
 * A fixed Second Wind card built on PowerCardBasic with no rules element. Its Update writes
 * constant text, computes the healing values from character stats and picks the action and an
 * extra note by race.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DataBinding;

using D20RulesEngine;
using RulesEngineCommon;

namespace CharTracker
{
    public class SecondWindCard : PowerCardBasic
    {
        protected string _surgeValue = String.Empty;
        protected string _surgesPerDay = String.Empty;

        /// <summary>
        /// Because Update is virtual, the PowerCardBasic constructor already runs this override
        /// once, before InternalId and IsSpecialCard are set; the call below repeats it with both
        /// in place.
        /// </summary>
        public unsafe SecondWindCard(CharacterSheetDisplay parent) : base(parent, null, String.Empty, false)
        {
            InternalId = "SecondWindCard";
            IsSpecialCard = true;

            Update();
        }

        public string SurgeValue
        {
            get { return _surgeValue; }
            set { _surgeValue = value; OnPropertyChanged("SurgeValue"); }
        }

        public string SurgesPerDay
        {
            get { return _surgesPerDay; }
            set { _surgesPerDay = value; OnPropertyChanged("SurgesPerDay"); }
        }

        public override void UpdateData(bool book)
        {
            // do nothing
        }

        public override unsafe void Update()
        {
            string raceString = BasicUtils.GetFirstOfStockType(_workspace, _workspace.StockTypeRace()); // Human

            this.BorderColor = "DarkRed";
            this.LinerColor = "#ddbbbb";

            this.PowerType = "Encounter Action".ToUpper();
            this.PowerName = "Second Wind";
            this.Page = "PH";
            // Only the exact race text "Dwarf" gives the Minor action and the extra note; any
            // other value gives Standard and no note.
            this.Action = "Dwarf" == raceString ? "Minor" : "Standard"; // Minor for Dwarf
            this.Range = "Personal";
            this.Target = "Self";

            int hpStat = _workspace.GetCharStat("Hit Points");
            // Integer division floors a quarter of hit points before the surge value stat is
            // added: 27 hit points and a stat of 2 give 6 + 2 = 8.
            this.SurgeValue = ((hpStat / 4) + _workspace.GetCharStat("Healing Surge Value")).ToString();
            this.SurgesPerDay = _workspace.GetCharStat("Healing Surges").ToString();

            this.PowerDetails = "Effect" +
                ": You spend a healing surge and regain " + SurgeValue + " hit points. You gain a +2 bonus to all defenses" +
                " until the start of your next turn.\n\n";

            this.AdditionalEffects = "Dwarf" != raceString ? String.Empty : 
                "Second wind is a minor action for dwarves.";
        }
    }
}
