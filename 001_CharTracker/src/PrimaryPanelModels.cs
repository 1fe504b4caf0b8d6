/*
 * Builds the bindable view models for the hit point, skill, defense and action point panels of a
 * character sheet. Each model reads the builder's D20Workspace and turns stats into display
 * strings. It pushes them through UpdatePropertyValue so bound views see the changes. The list
 * panels build their rows once in the constructor, and UpdatePanel only asks each row to Update
 * itself. The hit point and action point models call UpdatePanel from their constructors. The
 * blank-sheet flag on the parent display makes computed number fields empty instead of filled.
 * Values tracked during play, such as current hit points, surge uses, second wind and death saves,
 * live in workspace text strings keyed by the CUR_ tags.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using RulesEngineCommon;
using D20RulesEngine;
using DataBinding;

namespace CharTracker
{
   /// <summary>
   /// Model for hit point panel
   /// </summary>
   public class PanelModelHitPoints : PanelDataModelBase
   {
      /// <summary>
      /// Workspace text-string key for the current hit point entry; UpdatePanel reads a non-zero
      /// number stored here as damage taken, not as hit points remaining.
      /// </summary>
      public const string CurrentHPTag = "CUR_HitPoints";
      public const string CurrentSurgeUsesTag = "CUR_Surges";
      public const string TempHPTag = "CUR_TempHP";
      
      /// <summary>
      /// Every display field is a string, so a blank sheet can show empty text instead of a zero.
      /// </summary>
      string _maxHP;
      string _bloodiedHP;
      string _surgeValue;
      string _surgesPerDay;
      string _currentHP;
      string _currentSurgeUses;
      string _tempHP;
      
      string _savingThrows;
      string _resistances;
      string _conditions;
      
      bool _secondWindUsage;
      /// <summary>
      /// Only the first three death saves are backed by workspace text strings; UpdatePanel resets
      /// the fourth to false and hides it on every refresh.
      /// </summary>
      bool _deathSave1Usage, _deathSave2Usage, _deathSave3Usage, _deathSave4Usage;
      Visibility _deathSave4Visible;

      #region Properties
      public string MaxHP
      {
         get { return _maxHP; }
         set { UpdatePropertyValue("MaxHP", ref _maxHP, value); }
      }
      public string BloodiedHP
      {
         get { return _bloodiedHP; }
         set { UpdatePropertyValue("BloodiedHP", ref _bloodiedHP, value); }
      }
      public string SurgeValue
      {
         get { return _surgeValue; }
         set { UpdatePropertyValue("SurgeValue", ref _surgeValue, value); }
      }
      public string SurgesPerDay
      {
         get { return _surgesPerDay; }
         set { UpdatePropertyValue("SurgesPerDay", ref _surgesPerDay, value); }
      }
      public string CurrentHP
      {
         get { return _currentHP; }
         set { UpdatePropertyValue("CurrentHP", ref _currentHP, value); }
      }
      public string CurrentSurgeUses
      {
         get { return _currentSurgeUses; }
         set { UpdatePropertyValue("CurrentSurgeUses", ref _currentSurgeUses, value); }
      }
      public string TempHP
      {
         get { return _tempHP; }
         set { UpdatePropertyValue("TempHP", ref _tempHP, value); }
      }
      public string SavingThrows
      {
         get { return _savingThrows; }
         set { UpdatePropertyValue("SavingThrows", ref _savingThrows, value); }
      }
      public string Resistances
      {
         get { return _resistances; }
         set { UpdatePropertyValue("Resistances", ref _resistances, value); }
      }
      public string Conditions
      {
         get { return _conditions; }
         set { UpdatePropertyValue("Conditions", ref _conditions, value); }
      }

      /// <summary>
      /// The storage attribute ties this flag to the same CUR_SecWind key that UpdatePanel reads;
      /// DeathSave4Usage carries no such attribute.
      /// </summary>
      [TextStringPropertyStorage(Name = "CUR_SecWind")]
      public bool SecondWindUsage
      {
         get { return _secondWindUsage; }
         set { UpdatePropertyValue("SecondWindUsage", ref _secondWindUsage, value); }
      }
      [TextStringPropertyStorage(Name = "CUR_DeathSave1")]
      public bool DeathSave1Usage
      {
         get { return _deathSave1Usage; }
         set { UpdatePropertyValue("DeathSave1Usage", ref _deathSave1Usage, value); }
      }
      [TextStringPropertyStorage(Name = "CUR_DeathSave2")]
      public bool DeathSave2Usage
      {
         get { return _deathSave2Usage; }
         set { UpdatePropertyValue("DeathSave2Usage", ref _deathSave2Usage, value); }
      }
      [TextStringPropertyStorage(Name = "CUR_DeathSave3")]
      public bool DeathSave3Usage
      {
         get { return _deathSave3Usage; }
         set { UpdatePropertyValue("DeathSave3Usage", ref _deathSave3Usage, value); }
      }
      public bool DeathSave4Usage
      {
         get { return _deathSave4Usage; }
         set { UpdatePropertyValue("DeathSave4Usage", ref _deathSave4Usage, value); }
      }
      public Visibility DeathSave4Visible
      {
         get { return _deathSave4Visible; }
         set { UpdatePropertyValue("DeathSave4Visible", ref _deathSave4Visible, value); }
      }
      #endregion

      /// <summary>
      /// Fills every field at once, so the panel has values as soon as it is built.
      /// </summary>
      public PanelModelHitPoints(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         UpdatePanel();
      }

      #region Overrides
      /// <summary>
      /// Recomputes all fields from the workspace. The derived values use integer division: a
      /// maximum of 35 hit points gives bloodied 17 and a surge value of 8 plus the "Healing Surge
      /// Value" stat.
      /// </summary>
      public override void UpdatePanel()
      {
         D20Workspace ws = Builder.Workspace;
         // Read even on a blank sheet, because the current hit point branch below still uses it.
         int maxHP = ws.GetCharStat("Hit Points");

         // Health and surges.
         if (_parent.ParentDisplay.IsBlankSheet)
         {
            MaxHP = string.Empty;
            BloodiedHP = string.Empty;
            SurgeValue = string.Empty;
            SurgesPerDay = string.Empty;
         }
         else
         {
            MaxHP = maxHP.ToString();
            BloodiedHP = (maxHP / 2).ToString();
            SurgeValue = (maxHP / 4 + Builder.Workspace.GetCharStat("Healing Surge Value")).ToString();
            SurgesPerDay = ws.GetCharStat("Healing Surges").ToString();
         }

         // Absent keys are written as empty strings, so the text-string entries exist before they
         // are read and shown.
         if (String.IsNullOrEmpty(ws.GetTextString(CurrentHPTag)))
            ws.SetTextString(CurrentHPTag, String.Empty);
         if (String.IsNullOrEmpty(ws.GetTextString(CurrentSurgeUsesTag)))
            ws.SetTextString(CurrentSurgeUsesTag, String.Empty);

         string curHPStr = ws.GetTextString(CurrentHPTag);
         // The stored text is read three ways. Empty stays empty, "0" means full health (the
         // maximum), and any other number is damage. With a maximum of 35 and a stored "12",
         // current HP shows 23.
         if (String.IsNullOrEmpty(curHPStr))
         {
            // If the field is totally empty, leave it alone.
            CurrentHP = String.Empty;
         }
         else if ("0" == curHPStr)
         {
            // If it's zero, set to maximum.
            CurrentHP = maxHP.ToString();
         }
         else
         {
            // We now use the number to represent the amount of damage taken.
            int damage = NumberHelpers.TryParseInt(curHPStr);
            // When the parsed damage comes out as 0 for text other than "0", the stored text is
            // shown unchanged instead of a computed value.
            if (0 == damage)
               CurrentHP = ws.GetTextString(CurrentHPTag);
            else
               CurrentHP = (maxHP - damage).ToString();
         }

         // Surge uses and temporary hit points are shown exactly as stored, with no arithmetic.
         CurrentSurgeUses = ws.GetTextString(CurrentSurgeUsesTag);

         // Second Wind.
         if (String.IsNullOrEmpty(ws.GetTextString("CUR_SecWind")))
            ws.SetTextString("CUR_SecWind", "false");
         // Any stored text other than exactly "true" reads as false, including "True".
         SecondWindUsage = ws.GetTextString("CUR_SecWind") == "true";

         // Death Saves.
         if (String.IsNullOrEmpty(ws.GetTextString("CUR_DeathSave1")))
            ws.SetTextString("CUR_DeathSave1", "false");
         if (String.IsNullOrEmpty(ws.GetTextString("CUR_DeathSave2")))
            ws.SetTextString("CUR_DeathSave2", "false");
         if (String.IsNullOrEmpty(ws.GetTextString("CUR_DeathSave3")))
            ws.SetTextString("CUR_DeathSave3", "false");
         DeathSave1Usage = ws.GetTextString("CUR_DeathSave1") == "true";
         DeathSave2Usage = ws.GetTextString("CUR_DeathSave2") == "true";
         DeathSave3Usage = ws.GetTextString("CUR_DeathSave3") == "true";
         // The fourth death save has no storage key, so its state never survives a refresh.
         DeathSave4Usage = false;
         DeathSave4Visible = Visibility.Hidden;

         // Temporary Hit Poionts.
         if (String.IsNullOrEmpty(ws.GetTextString(TempHPTag)))
            ws.SetTextString(TempHPTag, String.Empty);
         TempHP = ws.GetTextString(TempHPTag);

         // Saving Thorws
         SavingThrows = "SAVING THROW MODS   " + BasicUtils.BuildSavingThrowString(ws);
         Resistances = "RESISTANCES   " + BasicUtils.BuildResistancesString(ws);
         Conditions = "CURRENT CONDITIONS AND EFFECTS   " + BasicUtils.BuildCurrentEffectsString(ws);
      }
      #endregion
   }
   
   
   #region Skills
   /// <summary>
   /// Data model for skill panels
   /// </summary>
   public class PanelModelSkills : PanelDataModelBase
   {
      ObservableList<PanelItemModelSkill> _skillList;
      [OwnedList]
      public ObservableList<PanelItemModelSkill> SkillList
      {
         get { return _skillList; }
         set { UpdatePropertyValue("SkillList", ref _skillList, value); }
      }

      public PanelModelSkills(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         // Creates one row per skill element the character has, in alphabetical order.
         SkillList = new ObservableList<PanelItemModelSkill>();
         D20Workspace ws = builder.Workspace;
         unsafe
         {
            CharElement* ce = null;
            List<string> names = new List<string>();
            // IterateCharElements is passed the previous element, starting from null, and the loop
            // stops when it returns null. Names are collected first so they can be sorted before
            // any rows are made.
            while (null != (ce = ws.IterateCharElements(ce, ws.StockTypeSkill())))
            {
               RulesElement* re = ws.CharToRulesElement(ce);
               names.Add(ws.RulesElementName(re));
            }
            names.Sort();
            foreach (string name in names)
               SkillList.Add(new PanelItemModelSkill(builder.Workspace, name, _parent.ParentDisplay.IsBlankSheet));
         }
      }


      #region Overrides
      /// <summary>
      /// Passes the current blank-sheet flag so each row decides whether to show numbers.
      /// </summary>
      public override void UpdatePanel()
      {
         // Update the parts that are prone to change
         foreach (PanelItemModelSkill skill in SkillList)
            skill.Update(Builder.Workspace, _parent.ParentDisplay.IsBlankSheet);
      }
      #endregion
   }

   /// <summary>
   /// Data model for skill panel items
   /// </summary>
   public class PanelItemModelSkill : NotifyPropertyChangedBase, IOwnedObject
   {
      public object Owner { get; set; }

      private string _name;
      string _score;
      string _ability;
      string _abilModPlusHalf;
      string _trained;
      string _armorPenalty;
      string _miscValue;

      #region Properties
      /// <summary>
      /// Set only by the constructor. It is the lookup key for the skill element and for the
      /// derived stats "&lt;Name&gt; trained" and "&lt;Name&gt; misc".
      /// </summary>
      public string Name
      {
         get { return _name; }
         protected set { _name = value; }
      }
      public string Score
      {
         get { return _score; }
         set { UpdatePropertyValue("Score", ref _score, value); }
      }
      public string Ability
      {
         get { return _ability; }
         set { UpdatePropertyValue("Ability", ref _ability, value); }
      }
      public string AbilModPlusHalf
      {
         get { return _abilModPlusHalf; }
         set { UpdatePropertyValue("AbilModPlusHalf", ref _abilModPlusHalf, value); }
      }
      public string Trained
      {
         get { return _trained; }
         set { UpdatePropertyValue("Trained", ref _trained, value); }
      }
      public string ArmorPenalty
      {
         get { return _armorPenalty; }
         set { UpdatePropertyValue("ArmorPenalty", ref _armorPenalty, value); }
      }
      public string MiscValue
      {
         get { return _miscValue; }
         set { UpdatePropertyValue("MiscValue", ref _miscValue, value); }
      }
      #endregion


      /// <summary>
      /// Construct a new skill panel item data model
      /// </summary>
      /// <param name="ws">Character sheet workspace</param>
      /// <param name="name">Name of skill (ie, Arcana)</param>
      public PanelItemModelSkill(D20Workspace ws, string name, bool isBlank)
      {
         Name = name;
         Update(ws, isBlank);
      }

      #region Methods
      /// <summary>
      /// Looks the skill up again by Name on every call, reads its key ability, then fills either
      /// blanks or computed numbers, and finally the armor penalty cell.
      /// </summary>
      public unsafe void Update(D20Workspace ws, bool isBlank)
      {
         RulesElement* re = ws.CharToRulesElement(ws.FindCharElement(Name, ws.StockTypeSkill()));
         string ability = ws.RulesElementField(re, "key ability");
         string penalty = "n/a";

         // The key ability is shortened to its first three letters in upper case, so
         // "Intelligence" becomes "INT"; a name shorter than three characters gives an empty
         // string.
         Ability = ability.Length >= 3 ? ability.Substring(0, 3).ToUpper() : "";

         // On a blank sheet, skills keyed on Strength, Constitution or Dexterity get an empty
         // penalty cell, while all other skills keep "n/a".
         if (isBlank)
         {
            if (ability == "Strength" || ability == "Constitution" || ability == "Dexterity")
               penalty = String.Empty;

            Score = String.Empty;
            AbilModPlusHalf = String.Empty;
            Trained = String.Empty;
            MiscValue = String.Empty;
         }
         else
         {
            int worth = ws.GetCharStat(Name);
            // The ability modifier of the key ability's score plus the half-level stat, shown as
            // one number.
            int modPlusHalf = ws.AbilityMod(ws.GetCharStat(ability)) + ws.StockStatHalfLevel();
            int trained = ws.GetCharStat(Name + " trained");
            int misc = ws.GetCharStat(Name + " misc");

            // Armor penalty applies to Str, Con, and Dex based skills
            if (ability == "Strength" || ability == "Constitution" || ability == "Dexterity")
               penalty = ws.GetCharStat("Armor penalty").ToString();

            Score = worth.ToString();
            AbilModPlusHalf = modPlusHalf.ToString();
            Trained = trained.ToString();
            // A zero misc value is shown blank; the trained value is shown even when it is zero.
            MiscValue = 0 == misc ? string.Empty : misc.ToString();
         }

         // A penalty of exactly "0" is blanked, so Str/Con/Dex skills with no armor penalty show
         // empty, while other skills show "n/a".
         ArmorPenalty = "0" == penalty ? string.Empty : penalty;
      }
      #endregion
   }
   #endregion
   
   
   #region Defenses
   /// <summary>
   /// Data model for Defense panels
   /// </summary>
   public class PanelModelDefenses : PanelDataModelBase
   {
      ObservableList<PanelItemModelDefenseBase> _defenseList;
      [OwnedList]
      public ObservableList<PanelItemModelDefenseBase> DefenseList
      {
         get { return _defenseList; }
         set { UpdatePropertyValue("DefenseList", ref _defenseList, value); }
      }

      public PanelModelDefenses(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
         : base(builder, panel, type)
      {
         // The rows come in a fixed order: the armor header and AC, then an "other" header before
         // each of Fortitude, Reflex and Will. The rows are built once and refreshed by
         // UpdatePanel.
         DefenseList = new ObservableList<PanelItemModelDefenseBase>();

         DefenseList.Add(new PanelItemModelDefenseHeaderArmor());
         DefenseList.Add(new PanelItemModelDefense(Builder.Workspace, "AC", "AC", _parent.ParentDisplay.IsBlankSheet));
         DefenseList.Add(new PanelItemModelDefenseHeaderOther());
         DefenseList.Add(new PanelItemModelDefense(Builder.Workspace, "Fortitude Defense", "FORT", _parent.ParentDisplay.IsBlankSheet));
         DefenseList.Add(new PanelItemModelDefenseHeaderOther());
         DefenseList.Add(new PanelItemModelDefense(Builder.Workspace, "Reflex Defense", "REF", _parent.ParentDisplay.IsBlankSheet));
         DefenseList.Add(new PanelItemModelDefenseHeaderOther());
         DefenseList.Add(new PanelItemModelDefense(Builder.Workspace, "Will Defense", "WILL", _parent.ParentDisplay.IsBlankSheet));
      }


      #region Overrides
      /// <summary>
      /// Header rows inherit the empty base Update, so only the defense rows change.
      /// </summary>
      public override void UpdatePanel()
      {
         // Update the parts that are prone to change
         foreach (PanelItemModelDefenseBase defense in DefenseList)
            defense.Update(Builder.Workspace, _parent.ParentDisplay.IsBlankSheet);
      }
      #endregion
   }

   /// <summary>
   /// Base item model for Defense panels
   /// </summary>
   public class PanelItemModelDefenseBase : NotifyPropertyChangedBase, IOwnedObject
   {
      public object Owner { get; set; }


      #region Methods
      /// <summary>
      /// The empty default lets header rows share the list with defense rows and take the same
      /// Update call.
      /// </summary>
      public virtual void Update(D20Workspace ws, bool isBlank)
      {
      }
      #endregion
   }

   /// <summary>
   /// Model for a single defense item
   /// </summary>
   public class PanelItemModelDefense : PanelItemModelDefenseBase
   {
      string _name;
      string _abbr;
      
      string _score;
      string _tenPlusHalf;
      string _abilityBonus;
      string _classBonus;
      string _featBonus;
      string _enhancementBonus;
      string _miscBonus1;
      string _miscBonus2;
      string _conditionals;

      #region Properties
      public string Name
      {
         get { return _name; }
         protected set { _name = value; }
      }
      public string Abbr
      {
         get { return _abbr; }
         protected set { _abbr = value; }
      }
      public string Score
      {
         get { return _score; }
         set { UpdatePropertyValue("Score", ref _score, value); }
      }
      public string TenPlusHalf
      {
         get { return _tenPlusHalf; }
         set { UpdatePropertyValue("TenPlusHalf", ref _tenPlusHalf, value); }
      }
      public string AbilityBonus
      {
         get { return _abilityBonus; }
         set { UpdatePropertyValue("AbilityBonus", ref _abilityBonus, value); }
      }
      public string ClassBonus
      {
         get { return _classBonus; }
         set { UpdatePropertyValue("ClassBonus", ref _classBonus, value); }
      }
      public string FeatBonus
      {
         get { return _featBonus; }
         set { UpdatePropertyValue("FeatBonus", ref _featBonus, value); }
      }
      public string EnhancementBonus
      {
         get { return _enhancementBonus; }
         set { UpdatePropertyValue("EnhancementBonus", ref _enhancementBonus, value); }
      }
      public string MiscBonus1
      {
         get { return _miscBonus1; }
         set { UpdatePropertyValue("MiscBonus1", ref _miscBonus1, value); }
      }
      public string MiscBonus2
      {
         get { return _miscBonus2; }
         set { UpdatePropertyValue("MiscBonus2", ref _miscBonus2, value); }
      }
      public string Conditionals
      {
         get { return _conditionals; }
         set { UpdatePropertyValue("Conditionals", ref _conditionals, value); }
      }
      #endregion

      public PanelItemModelDefense(D20Workspace ws, string name, string abbr, bool isBlank)
      {
         Name = name;
         Abbr = abbr;
         Update(ws, isBlank);
      }

      #region Overrides
      /// <summary>
      /// Splits a defense total into columns: 10 plus half level, armor and ability, the class,
      /// feat and enhancement types, other bonuses summed as Misc 1, and the leftover shown as Misc
      /// 2.
      /// </summary>
      public override void Update(D20Workspace ws, bool isBlank)
      {
         if (isBlank)
         {
            Score = String.Empty;
            TenPlusHalf = String.Empty;
            AbilityBonus = String.Empty;
            ClassBonus = String.Empty;
            FeatBonus = String.Empty;
            EnhancementBonus = String.Empty;
            MiscBonus1 = String.Empty;
            MiscBonus2 = String.Empty;
            Conditionals = String.Empty;
            return;
         }

         // Specific bonus types we want to break out of the Misc 1/2 bonus pool
         string[] bonusesToHighlight = { "Class", "Feat", "Enhancement" };
         // Cleared first, so a highlighted bonus type that is missing this time does not keep its
         // earlier value.
         ClassBonus = null;
         FeatBonus = null;
         EnhancementBonus = null;

         // Now begin the real work
         int value = ws.GetCharStat(Name);
         Score = value.ToString();

         int hLevel = 10 + ws.StockStatHalfLevel();
         string s = hLevel.ToString();
         TenPlusHalf = s;

         // This will contain the Misc 2 bonus
         int remain = value - hLevel;

         int FeatBonusValue = 0;
         int MiscValue = 0;
         uint nBonus = ws.CharStatBonusCount(Name);
         
         // remain starts as the total minus 10 plus half level, and every bonus is taken out of
         // it. For a total of 18 with half level 2, remain is 6. An armor bonus of 4 leaves 2. An
         // unlisted bonus of 1 leaves 1, so Misc 2 shows "1".
         for (uint i = 0; i < nBonus; i++)
         {
            string bonusType = ws.CharStatBonusName(Name, i);
            int bonus = ws.CharStatBonus(Name, i);

            // Armor and ability bonuses, matched without regard to case, are summed into
            // FeatBonusValue, which is shown in the AbilityBonus column.
            if (bonusType.ToLower() == "Armor".ToLower() || bonusType.ToLower() == "ability".ToLower())
            {
               FeatBonusValue += bonus;
               remain -= bonus;
            }
            else
            {
               // Check against the list of bonuses that we want to have their own lines
               bool found = false;
               for (int j = 0; j < bonusesToHighlight.Length; j++)
               {
                  // This match is case-sensitive, unlike the armor and ability test, so a type
                  // spelled in another case falls through to the Misc 1 sum.
                  if (bonusesToHighlight[j] == bonusType)
                  {
                     switch (j)
                     {
                        case 0: // Class
                           // If a highlighted type shows up more than once, the last value is
                           // shown, yet every one of them is subtracted from remain.
                           ClassBonus = bonus == 0 ? null : bonus.ToString();
                           break;
                        case 1: // Feat
                           FeatBonus = bonus == 0 ? null : bonus.ToString();
                           break;
                        default: // Enhancement
                           EnhancementBonus = bonus == 0 ? null : bonus.ToString();
                           break;
                     }
                     // Either way, we've found it so take the bonus out of the remainder
                     remain -= bonus;
                     found = true;
                     break;
                  }
               }
               if (!found)
               {
                  MiscValue += bonus;
                  remain -= bonus;
               }
            }
         }

         // A zero sum is set to null, so the column shows blank.
         AbilityBonus = FeatBonusValue == 0 ? null : FeatBonusValue.ToString();
         MiscBonus1 = MiscValue == 0 ? null : MiscValue.ToString();
         MiscBonus2 = remain == 0 ? null : remain.ToString();

         Conditionals = BasicUtils.BuildConditionalString(ws, Name, false);
      }
      #endregion
   }

   /// <summary>
   /// Model for Header, Armor stuff
   /// </summary>
   public class PanelItemModelDefenseHeaderArmor : PanelItemModelDefenseBase
   {
   }

   /// <summary>
   /// Model for Header, other defenses
   /// </summary>
   public class PanelItemModelDefenseHeaderOther : PanelItemModelDefenseBase
   {
   }
   #endregion
   
   
   /// <summary>
   /// Action Point Model
   /// </summary>
   public class PanelModelActionPoints : PanelDataModelBase
   {
      /// <summary>
      /// Workspace text-string key for current action points; the value is stored and shown as raw
      /// text.
      /// </summary>
      public const string CurrentActionPointsTag = "CUR_Action Points";

      private string _currentActionPoints;
      private string _additionalEffects;
      private double _height;

      #region Properties
      public string CurrentActionPoints
      {
         get { return _currentActionPoints; }
         set { UpdatePropertyValue("CurrentActionPoints", ref _currentActionPoints, value); }
      }
      /// <summary>
      /// This setter skips UpdatePropertyValue, unlike the other properties, even though
      /// UpdatePanel changes it on every refresh.
      /// </summary>
      public string AdditionalEffects
      {
         get { return _additionalEffects; }
         protected set { _additionalEffects = value; }
      }
      public double Height
      {
         get { return _height; }
         set { UpdatePropertyValue("Height", ref _height, value); }
      }
      #endregion

      public PanelModelActionPoints(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         // Fixed height; UpdatePanel never changes it.
         Height = 16;
         UpdatePanel();
      }

      #region Overrides
      /// <summary>
      /// Makes sure the text-string key exists, shows its raw text, and rebuilds the conditional
      /// effects for "Action Points".
      /// </summary>
      public override void UpdatePanel()
      {
         D20Workspace ws = Builder.Workspace;
         if (String.IsNullOrEmpty(ws.GetTextString(CharTracker.PanelModelActionPoints.CurrentActionPointsTag)))
            ws.SetTextString(CurrentActionPointsTag, String.Empty);
         CurrentActionPoints = ws.GetTextString(CurrentActionPointsTag);
         AdditionalEffects = BasicUtils.BuildConditionalString(ws, "Action Points", false);
      }
      #endregion
   }
}
