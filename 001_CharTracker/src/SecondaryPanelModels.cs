/*
 * Builds view models for the class feature, racial trait, feat, language, speed and senses panels
 * of a character sheet. Each constructor sets layout values that depend on the panel type, such as
 * line counts or heights, and then calls UpdatePanel to read the builder's D20Workspace. The
 * feature panels hand text layout and sizing to a NoteHolder. The language and senses panels walk
 * the character's elements with IterateCharElements. The speed panel splits its total into race,
 * armor, item and leftover parts. The blank-sheet flag on the parent display clears the speed
 * panel and is passed to each sense row.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;

using RulesEngineCommon;
using D20RulesEngine;
using DataBinding;


namespace CharTracker
{
   #region Features
   /// <summary>
   /// Base item model for Features panels
   /// </summary>
   public class PanelModelFeatures : PanelDataModelBase
   {
      NoteHolder _features;
      int _lines;
      double _height;
      TextBlock _formattedTextBlock;

      #region Properties
      public NoteHolder Features
      {
         get { return _features; }
         protected set { _features = value; }
      }
      public int Lines
      {
         get { return _lines; }
         protected set { _lines = value; }
      }
      public double Height
      {
         get { return _height; }
         set { UpdatePropertyValue("Height", ref _height, value); }
      }
      public TextBlock FormattedTextBlock
      {
         get { return _formattedTextBlock; }
         set { UpdatePropertyValue("FormattedTextBlock", ref _formattedTextBlock, value); }
      }
      #endregion

      public unsafe PanelModelFeatures(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         // The panel type picks both the element type NoteHolder collects and how many lines the
         // text block holds. Portrait and landscape differ, for example FEATS gets 20 lines and
         // FEATS_LANDSCAPE 26.
         if (PanelTypes.CLASS_FEATURES == _type || PanelTypes.CLASS_FEATURES_LANDSCAPE == _type)
         {
            Features = new NoteHolder(_parent.ParentDisplay, this, Builder.Workspace.StockTypeClassFeature());
            Lines = PanelTypes.CLASS_FEATURES == _type ? 16 : 15;
         }
         else if (PanelTypes.RACE_FEATURES == _type || PanelTypes.RACE_FEATURES_LANDSCAPE == _type)
         {
            Features = new NoteHolder(_parent.ParentDisplay, this, Builder.Workspace.StockTypeRacialTrait());
            Lines = PanelTypes.RACE_FEATURES == _type ? 9 : 8;
         }
         else if (PanelTypes.FEATS == _type || PanelTypes.FEATS_LANDSCAPE == _type)
         {
            Features = new NoteHolder(_parent.ParentDisplay, this, Builder.Workspace.StockTypeFeat());
            Lines = PanelTypes.FEATS == _type ? 20 : 26;
         }
         // UpdatePanel relies on Features having been assigned by one of the branches above.
         UpdatePanel();
      }

      #region Overrides
      /// <summary>
      /// Rebuilds the text block on each refresh and then reads RecommendedHeight, so
      /// CreateTextBlock has to run before the height is taken.
      /// </summary>
      public override void UpdatePanel()
      {
         FormattedTextBlock = Features.CreateTextBlock(Lines, true);
         Height = Features.RecommendedHeight;
      }
      #endregion
   }
   #endregion


   #region Languages
   /// <summary>
   /// Model for language panel
   /// </summary>
   public class PanelModelLanguages : PanelDataModelBase
   {
      private string _languages;
      double _height;

      #region Properties
      public string Languages
      {
         get { return _languages; }
         set { UpdatePropertyValue("Languages", ref _languages, value); }
      }

      public double Height
      {
         get { return _height; }
         set { UpdatePropertyValue("Height", ref _height, value); }
      }
      #endregion


      public PanelModelLanguages(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         // LANGUAGES gets 52; any other panel type gets 35.
         Height = PanelTypes.LANGUAGES == type ? 52 : 35;
         UpdatePanel();
      }

      #region Overrides
      public override unsafe void UpdatePanel()
      {
         D20Workspace ws = Builder.Workspace;
         System.Text.StringBuilder sb = new System.Text.StringBuilder(String.Empty);
         D20Type* dt = ws.StockTypeLanguage();
         CharElement* ce = null;
         // Walks language elements from null until null, joining names with ", "; a character with
         // no languages shows an empty string.
         while (null != (ce = ws.IterateCharElements(ce, dt)))
         {
            RulesElement* re = ws.CharToRulesElement(ce);
            if (sb.Length > 0)
               sb.Append(", ");
            sb.Append(ws.RulesElementName(re));
         }
         Languages = sb.ToString();
      }
      #endregion

   }
   #endregion


   #region - Speed Panel
   /// <summary>
   /// Model for Character Speed panel
   /// </summary>
   public class PanelModelSpeed : PanelDataModelBase
   {
      public const string SpeedTag = "Speed";
      string _score;
      string _base;
      string _armorBonus;
      string _itemBonus;
      string _miscBonus;
      string _conditionals;

      #region Properties
      public string Score
      {
         get { return _score; }
         set { UpdatePropertyValue("Score", ref _score, value); }
      }
      public string Base
      {
         get { return _base; }
         set { UpdatePropertyValue("Base", ref _base, value); }
      }
      public string ArmorBonus
      {
         get { return _armorBonus; }
         set { UpdatePropertyValue("ArmorBonus", ref _armorBonus, value); }
      }
      public string ItemBonus
      {
         get { return _itemBonus; }
         set { UpdatePropertyValue("ItemBonus", ref _itemBonus, value); }
      }
      public string MiscBonus
      {
         get { return _miscBonus; }
         set { UpdatePropertyValue("MiscBonus", ref _miscBonus, value); }
      }
      public string Conditionals
      {
         get { return _conditionals; }
         set { UpdatePropertyValue("Conditionals", ref _conditionals, value); }
      }
      #endregion

      public PanelModelSpeed(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         UpdatePanel();
      }

      #region Methods
      public override unsafe void UpdatePanel()
      {
         // A blank sheet empties every field and never touches the workspace.
         if (_parent.ParentDisplay.IsBlankSheet)
         {
            Score = string.Empty;
            Base = string.Empty;
            ArmorBonus = string.Empty;
            ItemBonus = string.Empty;
            MiscBonus = string.Empty;
            Conditionals = string.Empty;
            return;
         }

         D20Workspace ws = Builder.Workspace;

         string[] bonusTypes = { "Armor", "Item Slot" };

         // This is the full speed stat, not only the racial base; the parts taken out below leave
         // the leftover for MiscBonus.
         int baseSpeed = ws.GetCharStat(SpeedTag);
         int remain = baseSpeed;
         int raceMod = 0;

         Score = baseSpeed.ToString();

         // We parse through each of the stat adds to look for one that has come from a race.
         // It will be the one corresponding to the base speed
         D20StatAdd* sa = null;
         // The first stat add whose source is a race element supplies Base, and the loop stops
         // there. If there is none, Base shows "0" and the whole total lands in the other columns.
         while (null != (sa = ws.IterateStatAdds(sa, SpeedTag)))
         {
            RulesElement* re = ws.CharToRulesElement(ws.StatAddSource(sa));
            if (ws.RulesElement_type(re) == ws.StockTypeRace())
            {
               raceMod = ws.StatAddValue(sa);
               break;
            }
         }

         Base = raceMod.ToString();
         remain -= raceMod;

         // Index 0 fills ArmorBonus and index 1 fills ItemBonus. For a total of 5, a race value of
         // 6 and an armor bonus of -1, remain goes 5, -1, 0, so MiscBonus is blank.
         for (int i = 0; i < bonusTypes.Length; i++)
         {
            int bonus = ws.CharStatBonus(SpeedTag, bonusTypes[i]);
            if (0 == i)
            {
               ArmorBonus = bonus == 0 ? String.Empty : bonus.ToString();
            }
            else
            {
               ItemBonus = bonus == 0 ? String.Empty : bonus.ToString();
            }
            remain -= bonus;
         }

         MiscBonus = remain == 0 ? String.Empty : remain.ToString();

         Conditionals = BasicUtils.BuildConditionalString(ws, SpeedTag, false);
      }
      #endregion
   }
   #endregion


   #region - Senses panel
   /// <summary>
   /// Data model for Senses panel
   /// </summary>
   public class PanelModelSenses : PanelDataModelBase
   {
      ObservableList<PanelItemModelSenseBase> _senseList;
      string _specialSenses;
      [OwnedList]
      public ObservableList<PanelItemModelSenseBase> SenseList
      {
         get { return _senseList; }
         set { UpdatePropertyValue("SenseList", ref _senseList, value); }
      }
      public string SpecialSenses
      {
         get { return _specialSenses; }
         set { UpdatePropertyValue("SpecialSenses", ref _specialSenses, value); }
      }

      /// <summary>
      /// The rows are built once, in display order: Passive Insight, a spacer, then Passive
      /// Perception.
      /// </summary>
      public PanelModelSenses(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
      {
         SenseList = new ObservableList<PanelItemModelSenseBase>();
         SenseList.Add(new PanelItemModelSense(builder.Workspace, "Passive Insight", _parent.ParentDisplay.IsBlankSheet));
         SenseList.Add(new PanelItemModelSenseSpacer());
         SenseList.Add(new PanelItemModelSense(builder.Workspace, "Passive Perception", _parent.ParentDisplay.IsBlankSheet));
         UpdatePanel();
      }

      #region Overrides
      public override unsafe void UpdatePanel()
      {
         D20Workspace ws = Builder.Workspace;

         // Update all of the defined senses
         foreach (PanelItemModelSenseBase sense in SenseList)
            sense.Update(ws, _parent.ParentDisplay.IsBlankSheet);

         // Find Low-light, Darkvision or any vision type that is better
         {
            string visionType = String.Empty;
            CharElement* ce = null;
            // Darkvision always replaces the current choice, so a later darkvision entry wins. A
            // "Low" entry, matched without regard to case, is used only while nothing has been
            // chosen, and " Vision" is added to its name.
            while (null != (ce = ws.IterateCharElements(ce, ws.StockTypeVision())))
            {
               if (ws.RulesElementName(ce).StartsWith("Darkvision"))
               {
                  // Darkvision trumps anything
                  visionType = ws.RulesElementName(ce);
               }
               else if (ws.RulesElementName(ce).StartsWith("Low", StringComparison.InvariantCultureIgnoreCase) && String.Empty == visionType)
               {
                  // Otherwise don't override darkvision.
                  visionType = ws.RulesElementName(ce) + " Vision";
               }
            }
            SpecialSenses = visionType;
         }
      }
      #endregion
   }
   #endregion
}
