/*
 * Builds the bindable view models behind character-sheet panels and keeps them in step with the
 * rules engine. PanelDataModelBase records the owning panel, its page and the panel type, tracks
 * the collapsed state and turns all three into a short Serialize string. Each subclass overrides
 * UpdatePanel to read current values through Builder, or to clear them when the parent display is
 * a blank sheet. The subclass constructors call UpdatePanel or read `_parent.ParentDisplay`
 * directly, so they need a panel whose ParentPage is set.
 */
using System;
using DataBinding;
using RulesEngineCommon;
using System.Xml.Serialization;
using D20RulesEngine;

namespace CharTracker
{
	public class PanelDataModelBase : RulesEnginePropertyWrapperBase
	{
		protected MobilePanel _panel;
		protected PageLayout _parent;
		protected PanelTypes _type;
		/// <summary>
		/// Panels start expanded, and Serialize records only the collapsed state, so a default
		/// panel adds nothing to its string.
		/// </summary>
		private bool _isExpanded = true;
		private RulesEngineCommon.D20Char _charInfo;

		#region Properties

		public MobilePanel ParentPanel
		{
			get
			{
				return _panel;
			}
		}

		public PageLayout ParentPage
		{
			get
			{
				return _parent;
			}
		}

		public PanelTypes PanelType
		{
			get
			{
				return _type;
			}
		}

		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				UpdatePropertyValue<PanelDataModelBase, bool>("IsExpanded", ref _isExpanded, value);
			}
		}

		public RulesEngineCommon.D20Char CharInfo
		{
			get
			{
				return _charInfo;
			}
			set
			{
				UpdatePropertyValue<PanelModelHeader, RulesEngineCommon.D20Char>("CharInfo", ref _charInfo, value);
			}
		}

		#endregion Properties

        /// <summary>
        /// Owner is assigned before CharInfo is read through Builder, and `_parent` stays null when
        /// no panel is given.
        /// </summary>
        public PanelDataModelBase(IRulesEnginePropertyWrapper owner, MobilePanel panel, PanelTypes type)
		{
			Owner = owner;
			_panel = panel;
			_parent = (null == panel) ? null : panel.ParentPage;
			_type = type;
			CharInfo = Builder.CharacterData.CharacterInfo;
		}

		/// <summary>
		/// Does nothing here; each panel model overrides it to refresh its bound values from the
		/// workspace.
		/// </summary>
		public virtual void UpdatePanel()
		{
		}

		/// <summary>
		/// Keeps `_parent` in step with the new panel by the same rule as the constructor, so later
		/// UpdatePanel calls reach the right page.
		/// </summary>
		public virtual void SetParentPanel(MobilePanel panel)
		{
			_panel = panel;
			_parent = (null == panel) ? null : panel.ParentPage;
		}

		#region Helper Methods

		/// <summary>
		/// Gives the panel type name, optionally followed by ";" and ":"-separated extras. If
		/// PanelType.ToString() is "X", an expanded panel with no specific data gives "X". A
		/// collapsed one gives "X;Expanded=False", and one whose override returns "a=1" and is
		/// collapsed gives "X;a=1:Expanded=False".
		/// </summary>
		public string Serialize()
		{
			string data = PanelType.ToString();
			string specific = SerializeSpecific();

			if (!IsExpanded)
			{
				if (string.Empty != specific)
					specific += ":";
				specific += "Expanded=False";
			}

			if (string.Empty != specific)
				data += ";" + specific;

			return data;
		}

		/// <summary>
		/// Subclasses return their own settings here, without the leading ";".
		/// </summary>
		protected virtual string SerializeSpecific()
		{
			return string.Empty;
		}

		#endregion Helper Methods
	}

	#region Panel Models

	public class PanelModelHeader : PanelDataModelBase
	{
		public PanelModelHeader(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
			: base(builder, panel, type)
		{
			UpdatePanel();
		}

		/// <summary>
		/// A blank sheet clears CharInfo. Otherwise the character info is fetched again and
		/// refreshed with Update, so the header shows current values.
		/// </summary>
		public override void UpdatePanel()
		{
			if (_parent.ParentDisplay.IsBlankSheet)
			{
				CharInfo = null;
			}
			else
			{
				CharInfo = Builder.CharacterData.CharacterInfo;
				CharInfo.Update();
			}
		}
	}

	public class PanelModelInitiative : PanelDataModelBase
	{
		private string _score;
		private string _dexMod;
		private string _halfLevel;
		private string _miscMod;
		private string _conditionals;
		private string _tag;

		public string Score
		{
			get
			{
				return _score;
			}
			set
			{
				UpdatePropertyValue<PanelModelInitiative, string>("Score", ref _score, value);
			}
		}

		public string DexMod
		{
			get
			{
				return _dexMod;
			}
			set
			{
				UpdatePropertyValue<PanelModelInitiative, string>("DexMod", ref _dexMod, value);
			}
		}

		public string HalfLevel
		{
			get
			{
				return _halfLevel;
			}
			set
			{
				UpdatePropertyValue<PanelModelInitiative, string>("HalfLevel", ref _halfLevel, value);
			}
		}

		public string MiscMod
		{
			get
			{
				return _miscMod;
			}
			set
			{
				UpdatePropertyValue<PanelModelInitiative, string>("MiscMod", ref _miscMod, value);
			}
		}

		public string Conditionals
		{
			get
			{
				return _conditionals;
			}
			set
			{
				UpdatePropertyValue<PanelModelInitiative, string>("Conditionals", ref _conditionals, value);
			}
		}

		public string Tag
		{
			get
			{
				return _tag;
			}
			protected set
			{
				_tag = value;
			}
		}

		public PanelModelInitiative(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
		{
			Tag = "Initiative";
			UpdatePanel();
		}

		public override void UpdatePanel()
		{
			// A blank sheet shows empty strings in every field and skips the workspace entirely.
			if (_parent.ParentDisplay.IsBlankSheet)
			{
				Score = string.Empty;
				DexMod = string.Empty;
				HalfLevel = string.Empty;
				MiscMod = string.Empty;
				Conditionals = string.Empty;
				return;
			}

			// Splits the initiative total into its parts. For example, with total 7, Dexterity
			// modifier 3 and half level 2, the fields read Score "7", DexMod "3", HalfLevel "2"
			// and MiscMod "2". Any part that comes out zero is set to null, not "0".
			int total = Builder.Workspace.GetCharStat("Initiative");

			Score = (total).ToString();

			int leftOverMod = total;

			int dexMod = Builder.Workspace.AbilityMod(Builder.Workspace.GetCharStat("Dexterity"));
			DexMod = (0 == dexMod) ? null : dexMod.ToString();

			leftOverMod -= dexMod;

			int halfLevel = Builder.Workspace.StockStatHalfLevel();
			HalfLevel = (0 == halfLevel) ? null : halfLevel.ToString();

			leftOverMod -= halfLevel;

			MiscMod = (0 == leftOverMod) ? null : leftOverMod.ToString();

			// The final false argument is passed straight to BasicUtils.BuildConditionalString,
			// unchanged.
			Conditionals = BasicUtils.BuildConditionalString(Builder.Workspace, "Initiative", false);
		}
	}

	public class PanelModelAbilityScores : PanelDataModelBase
	{
		private ObservableList<PanelItemModelAbilityScoreBase> _abilityScoreList;

		[OwnedList]
		public ObservableList<PanelItemModelAbilityScoreBase> AbilityScoreList
		{
			get
			{
				return _abilityScoreList;
			}
			set
			{
				UpdatePropertyValue<PanelModelAbilityScores, ObservableList<PanelItemModelAbilityScoreBase>>("AbilityScoreList", ref _abilityScoreList, value);
			}
		}

        public PanelModelAbilityScores(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
		{
			AbilityScoreList = new ObservableList<PanelItemModelAbilityScoreBase>();

			// A spacer follows every odd index, so six scores give 0, 1, spacer, 2, 3, spacer, 4,
			// 5, spacer, with a trailing spacer whenever the count is even.
			uint num_scores = builder.Workspace.num_scores();
			for (uint i = 0; i < num_scores; i++)
			{
				AbilityScoreList.Add(new PanelItemModelAbilityScore(builder.Workspace, i, _parent.ParentDisplay.IsBlankSheet));

				if ((i % 2 == 1) && (i > 0) && (i < num_scores))
					AbilityScoreList.Add(new PanelItemModelAbilityScoreSpacer());
			}
		}

        //Update individual ability scores;
		public override void UpdatePanel()
		{
			// Spacers inherit the empty base Update, so only real score items change here.
			foreach (var item in AbilityScoreList)
			{
				if (null != item)
				{
                    item.Update(Builder.Workspace, _parent.ParentDisplay.IsBlankSheet);
				}
			}
		}
	}

    /// <summary>
    /// Common base so that score items and spacers can share one observable list.
    /// </summary>
    public class PanelItemModelAbilityScoreBase : NotifyPropertyChangedBase, IOwnedObject
    {
        public object Owner { get; set; }

        public virtual void Update(D20Workspace ws, bool isBlank)
        {
        }
    }

    public class PanelItemModelAbilityScoreSpacer : PanelItemModelAbilityScoreBase
    {
    }

    public class PanelItemModelAbilityScore : PanelItemModelAbilityScoreBase
	{
		private string _abbr;
		private string _name;
        private string _score;
        private string _mod;
        private string _modPlusHalf;
        private uint _index;

		public string Abbr
		{
			get
			{
				return _abbr;
			}
			protected set
			{
				_abbr = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			protected set
			{
				_name = value;
			}
		}

        public string Score
        {
            get
            {
                return _score;
            }
            set
            {
                UpdatePropertyValue<PanelItemModelAbilityScore, string>("Score", ref _score, value);
            }
        }

		public string Mod
		{
            get
            {
                return _mod;
            }
            set
            {
                UpdatePropertyValue<PanelItemModelAbilityScore, string>("Mod", ref _mod, value);
            }
        }

        public string ModPlusHalf
		{
            get
            {
                return _modPlusHalf;
            }
            set
            {
                UpdatePropertyValue<PanelItemModelAbilityScore, string>("ModPlusHalf", ref _modPlusHalf, value);
            }
        }

		public PanelItemModelAbilityScore(D20Workspace ws, uint index, bool isBlank)
		{
            _index = index;
			Name = ws.score_name(index);
			// Uppercases the first three letters, so "Strength" becomes "STR"; Substring needs
			// names of at least three characters.
			Abbr = (null == Name) ? string.Empty : Name.Substring(0, 3).ToUpper();
            Update(ws, isBlank);
		}

        /// <summary>
        /// A blank sheet clears the three strings. Otherwise each value is read from the workspace
        /// by the index saved in the constructor.
        /// </summary>
        public override void Update(D20Workspace ws, bool isBlank)
        {
            if (isBlank)
            {
                Score = string.Empty;
                Mod = string.Empty;
                ModPlusHalf = string.Empty;
            }
            else
            {
                Score = ws.score_value(_index).ToString();
                Mod = ws.score_mod(_index).ToString();
                // Adds half the level to the modifier, so a modifier of 3 at half level 2 gives
                // "5".
                ModPlusHalf = (ws.score_mod(_index) + ws.StockStatHalfLevel()).ToString();
            }           
        }
	}

	#endregion Panel Models
}
