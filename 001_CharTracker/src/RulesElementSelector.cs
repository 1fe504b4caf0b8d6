/*
 * Builds the tree of weapon-and-power combinations shown in an attack or damage workspace panel,
 * with bonus breakdowns for each combination. WeaponWorkspaceHolder walks the rules engine's
 * weapons and powers and creates one WorkspaceSelectionItem per valid pair. It then adds powers
 * that need no weapon, and finally four empty slots. Each item object is placed in two trees, one
 * grouped by weapon and one by power, so a checkbox change shows in both. Checked combinations are
 * stored as "power - weapon" names in the list the caller passed in, and GetSelectedCombos joins
 * them with ":". Each item works out its attack and damage breakdowns the first time one of them
 * is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using DataBinding;

namespace CharTracker
{
	/// <summary>
	/// A plain integer rectangle given by its four edges.
	/// </summary>
	[System.Serializable]
	public struct RECT
	{
		public int Left, Top, Right, Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	/// <summary>
	/// A plain integer point.
	/// </summary>
	[System.Serializable]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// Tree header node that starts expanded with an empty child collection; ItemName is fixed at
	/// construction and raises no change notice.
	/// </summary>
	public class WorkspaceSelectionHeader : NotifyPropertyChangedBase
	{
		private string _itemName;
		private bool _isExpanded;

		public string ItemName
		{
			get
			{
				return _itemName;
			}
			protected set
			{
				_itemName = value;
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
				UpdatePropertyValue<WorkspaceSelectionHeader, bool>("IsExpanded", ref _isExpanded, value);
			}
		}

		public ObservableCollection<WorkspaceSelectionItem> Children
		{
			get;
			set;
		}

		public WorkspaceSelectionHeader(string n)
		{
			ItemName = n;
			IsExpanded = true;
			Children = new ObservableCollection<WorkspaceSelectionItem>();
		}
	}

	/// <summary>
	/// Selectable leaf for one power and weapon pair; IsExpanded and Selected raise PropertyChanged
	/// on every assignment, even when the value is unchanged.
	/// </summary>
	public class WorkspaceSelectionItem : NotifyPropertyChangedBase, IOwnedObject
	{
		private string _itemName;
		private string _combinedName;
		private bool _isExpanded;
		private bool _selected;

		public object Owner { get; set; }

		public string ItemName
		{
			get
			{
				return _itemName;
			}
			protected set
			{
				_itemName = value;
			}
		}

		public string CombinedName
		{
			get
			{
				return _combinedName;
			}
			protected set
			{
				_combinedName = value;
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
				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				OnPropertyChanged("Selected");
			}
		}

		/// <summary>
		/// Raw pointers into rules engine data; both are null for empty slots and for entries under
		/// "Unarmed".
		/// </summary>
		public unsafe D20RulesEngine.CharLoot* Weapon { get; set; }
		public unsafe D20RulesEngine.RulesElement* Power { get; set; }
		public D20RulesEngine.D20PowerStats Stats { get; set; }

		public string AtkString { get; set; }
		public string DmgString { get; set; }

		public string WeaponName { get; set; }
		public string PowerName { get; set; }

		/// <summary>
		/// Each breakdown is computed once; a later change to Stats does not rebuild values that
		/// have already been read.
		/// </summary>
		private bool _dmgBuilt = false;
		private bool _atkBuilt = false;
		private string _attackBonusHalfLevel;
		private string _attackBonusAbility;
		private string _attackBonusClass;
		private string _attackBonusProficiency;
		private string _attackBonusFeat;
		private string _attackBonusEnhancement;
		private string _attackBonusMisc;
		private string _damageBonusAbility;
		private string _damageBonusFeat;
		private string _damageBonusEnhancement;
		private string _damageBonusMisc1;
		private string _damageBonusMisc2;

		/// <summary>
		/// Every attack breakdown getter first runs BuildAttackStats, so reading any one of them
		/// fills them all.
		/// </summary>
		public string AttackBonusHalfLevel
		{
			get
			{
				BuildAttackStats();
				return _attackBonusHalfLevel;
			}
			protected set
			{
				_attackBonusHalfLevel = value;
			}
		}

		public string AttackBonusAbility
		{
			get
			{
				BuildAttackStats();
				return _attackBonusAbility;
			}
			protected set
			{
				_attackBonusAbility = value;
			}
		}

		public string AttackBonusClass
		{
			get
			{
				BuildAttackStats();
				return _attackBonusClass;
			}
			protected set
			{
				_attackBonusClass = value;
			}
		}

		public string AttackBonusProficiency
		{
			get
			{
				BuildAttackStats();
				return _attackBonusProficiency;
			}
			protected set
			{
				_attackBonusProficiency = value;
			}
		}

		public string AttackBonusFeat
		{
			get
			{
				BuildAttackStats();
				return _attackBonusFeat;
			}
			protected set
			{
				_attackBonusFeat = value;
			}
		}

		public string AttackBonusEnhancement
		{
			get
			{
				BuildAttackStats();
				return _attackBonusEnhancement;
			}
			protected set
			{
				_attackBonusEnhancement = value;
			}
		}

		public string AttackBonusMisc
		{
			get
			{
				BuildAttackStats();
				return _attackBonusMisc;
			}
			protected set
			{
				_attackBonusMisc = value;
			}
		}

		/// <summary>
		/// Damage getters fill all damage fields in the same way through BuildDamageStats.
		/// </summary>
		public string DamageBonusAbility
		{
			get
			{
				BuildDamageStats();
				return _damageBonusAbility;
			}
			protected set
			{
				_damageBonusAbility = value;
			}
		}

		public string DamageBonusFeat
		{
			get
			{
				BuildDamageStats();
				return _damageBonusFeat;
			}
			protected set
			{
				_damageBonusFeat = value;
			}
		}

		public string DamageBonusEnhancement
		{
			get
			{
				BuildDamageStats();
				return _damageBonusEnhancement;
			}
			protected set
			{
				_damageBonusEnhancement = value;
			}
		}

		public string DamageBonusMisc1
		{
			get
			{
				BuildDamageStats();
				return _damageBonusMisc1;
			}
			protected set
			{
				_damageBonusMisc1 = value;
			}
		}

		public string DamageBonusMisc2
		{
			get
			{
				BuildDamageStats();
				return _damageBonusMisc2;
			}
			protected set
			{
				_damageBonusMisc2 = value;
			}
		}

		public WorkspaceSelectionItem(string powerName, string combinedName, D20RulesEngine.D20PowerStats powerStats)
		{
			ItemName = powerName;
			CombinedName = combinedName;
			Stats = powerStats;
		}

		/// <summary>
		/// The built flag is set before the null check, so an item without Stats, such as an empty
		/// slot, leaves every attack field null and never retries.
		/// </summary>
		private void BuildAttackStats()
		{
			if (_atkBuilt)
				return;

			_atkBuilt = true;

			string[] barr = new string[]{ "HALF-LEVEL", "abilmod", "Class", "Proficiency", "Feat", "Enhancement" };

			if (null == Stats)
				return;

			int attack = 0;
			int count = ((int)Stats.AttBonusCount());

			// Each bonus name is matched by prefix against the categories in order, and the first
			// match wins. Matched amounts are added to `attack`, while unmatched bonuses go
			// uncounted and end up in the misc remainder.
			for (uint i = 0; i < count; ++i)
			{
				for (int j = 0; j < barr.Length; j++)
				{
					if (Stats.AttBonusName(i).IndexOf(barr[j]) == 0)
					{
						var atkinfo = Stats.AttBonus(i);
						if (0 == j)
							AttackBonusHalfLevel = atkinfo.ToString();
						else if (1 == j)
							AttackBonusAbility = atkinfo.ToString();
						else if (2 == j)
							AttackBonusClass = atkinfo.ToString();
						else if (3 == j)
							AttackBonusProficiency = atkinfo.ToString();
						else if (4 == j)
							AttackBonusFeat = atkinfo.ToString();
						else if (5 == j)
							AttackBonusEnhancement = atkinfo.ToString();

						attack += atkinfo;
						break;
					}
				}
			}

			// Misc is whatever the named categories don't explain. With attack 8 and matched
			// bonuses 2, 4 and 2 it is the empty string, and with attack 9 it is "1".
			AttackBonusMisc = (Stats.attack - attack == 0) ? string.Empty : (Stats.attack - attack).ToString();
		}

		/// <summary>
		/// Reads the flat part of the damage text from the first '+', or failing that the first
		/// '-', so "2d6+7" passes "+7" to TryParseInt as the starting `stillleft`.
		/// </summary>
		private void BuildDamageStats()
		{
			if (_dmgBuilt)
				return;

			_dmgBuilt = true;

			if (null != Stats && null != Stats.damage)
			{
				string[] barr = new string[] { "abilmod", "Feat", "Enhancement" };

				int stillleft = 0;
				int sign = Stats.damage.IndexOf('+');
				if (sign < 0)
					sign = Stats.damage.IndexOf('-');
				if (sign > -1 && sign < Stats.damage.Length)
					stillleft = NumberHelpers.TryParseInt(Stats.damage.Substring(sign));

				int miscleft = 0;
				int count = ((int)Stats.DmgBonusCount());
				for (uint i = 0; i < count; ++i)
				{
					bool misc = false;
					var dmginfo = Stats.DmgBonus(i);

					// The flag is set only when a named category matched, and a matched bonus is
					// subtracted from `stillleft` alone.
					for (int j = 0; j < barr.Length; j++)
					{
						if (Stats.DmgBonusName(i).IndexOf(barr[j]) == 0)
						{
							if (0 == j)
								DamageBonusAbility = dmginfo.ToString();
							else if (1 == j)
								DamageBonusFeat = dmginfo.ToString();
							else if (2 == j)
								DamageBonusEnhancement = dmginfo.ToString();
							stillleft -= dmginfo;
							misc = true;
							break;
						}
					}

					// Unmatched bonuses go into Misc1 and are also subtracted from the flat part.
					if (!misc)
					{
						miscleft += dmginfo;
						stillleft -= dmginfo;
					}
				}

				// Taking the flat part as 7, with abilmod 4, Feat 1 and one unnamed bonus of 1,
				// this gives Misc1 "1" and Misc2 "1". Misc2 is the share of the flat part no bonus
				// explains, and a zero gives null.
				DamageBonusMisc1 = (miscleft == 0) ? null : miscleft.ToString();
				DamageBonusMisc2 = (stillleft == 0) ? null : stillleft.ToString();
			}
		}
	}

	/// <summary>
	/// Adds nothing to the base; InitWorkspaceList picks this type or WorkspaceDamageItem from the
	/// panel type.
	/// </summary>
	public class WorkspaceAttackItem : WorkspaceSelectionItem
	{
		public WorkspaceAttackItem(string powerName, string combinedName, D20RulesEngine.D20PowerStats powerStats)
			: base(powerName, combinedName, powerStats)
		{
		}
	}

	public class WorkspaceDamageItem : WorkspaceSelectionItem
	{
		public WorkspaceDamageItem(string powerName, string combinedName, D20RulesEngine.D20PowerStats powerStats)
			: base(powerName, combinedName, powerStats)
		{
		}
	}

	public class WeaponWorkspaceHolder
	{
		private ObservableCollection<WorkspaceSelectionHeader> ocWorkspaceWeaponsByWeapon;
		private ObservableCollection<WorkspaceSelectionHeader> ocWorkspaceWeaponsByPower;
		/// <summary>
		/// The constructor replaces this with the caller's list, so SaveSelections changes the
		/// caller's own list.
		/// </summary>
		private List<string> _selectedComboList = new List<string>();
		private PanelTypes _panelType;
		private CharacterSheetDisplay _parent;
		private D20RulesEngine.D20Workspace _workspace;

		/// <summary>
		/// Returns only the tree grouped by weapon, which still holds every item, empty slots
		/// included.
		/// </summary>
		public ObservableCollection<WorkspaceSelectionHeader> GetWorkspaceWeapons
		{
			get
			{
				return ocWorkspaceWeaponsByWeapon;
			}
		}

		public WeaponWorkspaceHolder(CharacterSheetDisplay parent, List<string> selections, PanelTypes type)
		{
			_parent = parent;
			_workspace = parent.Workspace;
			_selectedComboList = selections;
			_panelType = type;
			InitWorkspaceList();
		}

		/// <summary>
		/// Rebuilds both trees from the workspace. The tree views get the new collections only
		/// while the workspace panel is visible; otherwise they keep the old ones until
		/// PopulateWorkspaceSelectionPanel runs.
		/// </summary>
		public void Update()
		{
			ocWorkspaceWeaponsByWeapon = null;
			ocWorkspaceWeaponsByPower = null;
			InitWorkspaceList();
			if (Visibility.Visible == _parent.WorkspaceStackPanel.Visibility)
				PopulateWorkspaceSelectionPanel();
		}

		/// <summary>
		/// Walks only the weapon tree, since it contains every item. Each checked empty slot adds "
		/// ", and names are saved in tree order.
		/// </summary>
		public void SaveSelections()
		{
			_selectedComboList.Clear();

			WorkspaceSelectionHeader wsh = null;
			WorkspaceSelectionItem wsi = null;
			for (int i = 0; i < GetWorkspaceWeapons.Count; i++)
			{
				wsh = GetWorkspaceWeapons[i];
				for (int j = 0; j < wsh.Children.Count; j++)
				{
					wsi = wsh.Children[j];
					if (null != wsi && wsi.Selected)
					{
						_selectedComboList.Add(wsi.CombinedName);
					}
				}
			}
		}

		public int GetSelectedCount()
		{
			return _selectedComboList.Count;
		}

		/// <summary>
		/// Two entries, "Melee Basic Attack - Longsword" and " ", give "Melee Basic Attack -
		/// Longsword: ".
		/// </summary>
		public string GetSelectedCombos()
		{
			StringBuilder sb = new StringBuilder(string.Empty);
			foreach (string s in _selectedComboList)
			{
				if (sb.Length > 0)
					sb.Append(":");
				sb.Append(s);
			}

			return sb.ToString();
		}

		public void OverrideWorkspaceLists(CharacterSheetDisplay display)
		{
		}

		/// <summary>
		/// Returns 0 unless it had to build the lists itself, since the count comes only from that
		/// call.
		/// </summary>
		public int PopulateWorkspaceSelectionPanel()
		{
			int count = 0;
			if (null == ocWorkspaceWeaponsByWeapon || null == ocWorkspaceWeaponsByPower)
			{
				count = InitWorkspaceList();
			}

			_parent.WorkspaceSelectionByWeaponTreeView.ItemsSource = ocWorkspaceWeaponsByWeapon;
			_parent.WorkspaceSelectionByPowerTreeView.ItemsSource = ocWorkspaceWeaponsByPower;

			return count;
		}

		/// <summary>
		/// Returns the number of items created, empty slots included. Each engine iterator takes
		/// the previous pointer, starting from null, and returns null when done. Only weapons with
		/// a count of at least one are listed, and a weapon header is added even when no power
		/// pairs with it.
		/// </summary>
		unsafe private int InitWorkspaceList()
		{
			D20RulesEngine.CharLoot* w = null;
			D20RulesEngine.CharElement* ce = null;
			WorkspaceSelectionHeader wsh = null;
			D20RulesEngine.RulesElement* re = null;
			D20RulesEngine.D20PowerStats stats = null;

			bool blank = _parent.IsBlankSheet;
			int count = 0;
			int basicatkcount = 0;
			// A non-empty list means selections were saved before, and items are checked by name
			// instead of by default.
			bool userSavedList = (_selectedComboList.Count > 0);
			ocWorkspaceWeaponsByWeapon = new ObservableCollection<WorkspaceSelectionHeader>();
			ocWorkspaceWeaponsByPower = new ObservableCollection<WorkspaceSelectionHeader>();
			while (null != (w = _workspace.IterateWeapons(w)))
			{
				if (_workspace.CharLootCount(w) >= 1)
				{
					wsh = new WorkspaceSelectionHeader(_workspace.CharLootName(w));
					ce = null;
					while (null != (ce = _workspace.IterateCharElements(ce, _workspace.StockTypePower())))
					{
						re = _workspace.CharToRulesElement(ce);
						if (_workspace.IsValidPowerCombo(w, re))
						{
							stats = _workspace.PowerStats(w, re);
							if (null != stats)
							{
								string powerName = _workspace.RulesElementName(re);
								string combinedName = powerName + " - " + wsh.ItemName;

								WorkspaceSelectionItem newItem = (PanelTypes.ATTACK_WORKSPACE == _panelType)
									? (WorkspaceSelectionItem)new WorkspaceAttackItem(powerName, combinedName, stats)
									: (WorkspaceSelectionItem)new WorkspaceDamageItem(powerName, combinedName, stats);

								// When nothing was saved and the sheet is not blank, only the
								// first two combinations whose power is in `_basicAttacks` are
								// checked by default.
								if (userSavedList)
								{
									newItem.Selected = (_selectedComboList.Contains(combinedName)) ? true : false;
								}
								else if (!blank && (basicatkcount < 2) && _basicAttacks.Contains(powerName))
								{
									newItem.Selected = true;
									basicatkcount++;
								}
								else 
								{
									newItem.Selected = false;
								}

								newItem.Weapon = w;
								newItem.Power = re;
								newItem.Stats = stats;
								newItem.WeaponName = wsh.ItemName;
								newItem.PowerName = powerName;
								newItem.AtkString = stats.attack.ToString();
								newItem.DmgString = stats.damage;

								wsh.Children.Add(newItem);

								// Groups by power name with a linear search; the same item object
								// goes under the power header, so both trees share its Selected
								// state.
								bool found = false;
								for (int i = 0; i < ocWorkspaceWeaponsByPower.Count; i++)
								{
									WorkspaceSelectionHeader powerNode = ocWorkspaceWeaponsByPower[i];
									if (powerNode.ItemName == powerName)
									{
										ocWorkspaceWeaponsByPower[i].Children.Add(newItem);
										found = true;
										break;
									}
								}

								if (!found)
								{
									WorkspaceSelectionHeader powerNode = new WorkspaceSelectionHeader(powerName);
									powerNode.Children.Add(newItem);
									ocWorkspaceWeaponsByPower.Add(powerNode);
								}

								++count;
							}
						}
					}
					ocWorkspaceWeaponsByWeapon.Add(wsh);
				}
			}

			// Add in the powers that don't require a weapon
			wsh = new WorkspaceSelectionHeader("Unarmed");
			ce = null;
			while (null != (ce = _workspace.IterateCharElements(ce, _workspace.StockTypePower())))
			{
				re = _workspace.CharToRulesElement(ce);
				// `w` is null here because the weapon loop ran until the iterator returned null,
				// which is also why Weapon ends up null for these items.
				stats = _workspace.PowerStats(null, re, D20RulesEngine.D20Workspace.UNARMED);

				if (null != stats)
				{
					string powerName = _workspace.RulesElementName(re);
					string combinedName = powerName + " - " + wsh.ItemName;

					WorkspaceSelectionItem newItem = (PanelTypes.ATTACK_WORKSPACE == _panelType)
						? (WorkspaceSelectionItem)new WorkspaceAttackItem(powerName, combinedName, stats)
						: (WorkspaceSelectionItem)new WorkspaceDamageItem(powerName, combinedName, stats);

					if (userSavedList)
					{
						newItem.Selected = (_selectedComboList.Contains(combinedName)) ? true : false;
					}
					else if (!blank && (basicatkcount < 2) && _basicAttacks.Contains(powerName))
					{
						newItem.Selected = true;
						basicatkcount++;
					}
					else
					{
						newItem.Selected = false;
					}

					newItem.Weapon = w;
					newItem.Power = re;
					newItem.Stats = stats;
					newItem.WeaponName = wsh.ItemName;
					newItem.PowerName = powerName;
					newItem.AtkString = stats.attack.ToString();
					newItem.DmgString = stats.damage;

					wsh.Children.Add(newItem);

					bool found = false;
					for (int i = 0; i < ocWorkspaceWeaponsByPower.Count; i++)
					{
						WorkspaceSelectionHeader powerNode = ocWorkspaceWeaponsByPower[i];
						if (powerNode.ItemName == powerName)
						{
							ocWorkspaceWeaponsByPower[i].Children.Add(newItem);
							found = true;
							break;
						}
					}

					if (!found)
					{
						WorkspaceSelectionHeader powerNode = new WorkspaceSelectionHeader(powerName);
						powerNode.Children.Add(newItem);
						ocWorkspaceWeaponsByPower.Add(powerNode);
					}

					++count;
				}
			}
			// The Unarmed header is added even when it has no children.
			ocWorkspaceWeaponsByWeapon.Add(wsh);

			// Count how many of the saved slots are empty entries (a space " " instead of an empty string).
			int numEmptySelected = 0;
			if (userSavedList)
			{
				foreach (string s in _selectedComboList)
				{
					if (" " == s)
						numEmptySelected++;
				}
			}

			// Add Unused Empty Slots
			wsh = new WorkspaceSelectionHeader("Empty Slots");
			// Always four slots. Their combined name " " is what SaveSelections stores and what
			// gets counted above, and their null Stats leave every breakdown null.
			for (int j = 0; j < 4; j++)
			{
				WorkspaceSelectionItem newItem = (PanelTypes.ATTACK_WORKSPACE == _panelType)
						? (WorkspaceSelectionItem)new WorkspaceAttackItem("<empty slot>", " ", null)
						: (WorkspaceSelectionItem)new WorkspaceDamageItem("<empty slot>", " ", null);

				if (userSavedList)
				{
					if (numEmptySelected > 0)
					{
						newItem.Selected = true;
						numEmptySelected--;
					}
					else
					{
						newItem.Selected = false;
					}
				}
				else
				{
					// Without a saved list, empty slots make up the default to two checked
					// entries. A blank sheet therefore gets two checked empty slots, and one basic
					// attack gets one.
					if (basicatkcount < 2)
					{
						newItem.Selected = true;
						basicatkcount++;
					}
					else
					{
						newItem.Selected = false;
					}
				}

				newItem.Weapon = null;
				newItem.Power = null;
				newItem.WeaponName = newItem.ItemName;
				newItem.PowerName = newItem.ItemName;
				newItem.AtkString = "";
				newItem.DmgString = "";
				wsh.Children.Add(newItem);
				++count;
			}
			// The same header object is added to both trees, so the empty slots appear under each.
			ocWorkspaceWeaponsByWeapon.Add(wsh);
			ocWorkspaceWeaponsByPower.Add(wsh);

			// Writes the default picks, always at least two, into the shared list, so later
			// rebuilds treat them as saved selections.
			if (false == userSavedList)
				SaveSelections();

			return count;
		}

		/// <summary>
		/// Power names checked by default when no selections were saved.
		/// </summary>
		private static HashSet<string> _basicAttacks = new HashSet<string> { "Melee Basic Attack", "Ranged Basic Attack", "Magic Missile", "Eldritch Blast" };
	}
}
