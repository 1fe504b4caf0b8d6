/*
 * Builds and keeps the list of weapon rows a user can tick, either for the sheet's basic-attack
 * area or for one power's card, along with the names of the chosen rows. The constructor picks the
 * builder by whether a power name was given. Later rebuilds through Update, SetLayoutXml and
 * PopulateBasicAttackSelectionPanel pick it by whether basic_attack_panel or PowerCard is set, so
 * one of those fields has to be assigned after construction. Saved names reach the rows by exact
 * name match during a build, and ticks flow back into the names only through SaveSelections.
 * GetLayoutXml and SetLayoutXml persist the names as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using D20RulesEngine;

namespace CharTracker
{
	public class BasicAttackHolder
    {
        public string _powerName = String.Empty; //only gets set if there is a PowerCard associated with the selectionPanel

		#region Properties
		/// <summary>
		/// Rows bound to the selection window; null until the first build and again after Update
		/// until a rebuild succeeds.
		/// </summary>
		private List<WeaponSelection> _basicAttackWeaponsToDisplay;
		public List<WeaponSelection> GetBasicAttackWeapons { get { return _basicAttackWeaponsToDisplay; } }
		#endregion

		#region Managed Members
	
		/// <summary>
		/// When set, rebuilds use the basic-attack builder and the window label speaks of the Basic
		/// Attack area; it is checked before PowerCard.
		/// </summary>
		public MobilePanel basic_attack_panel;
		public PowerCard PowerCard;
		#endregion

		#region Local Members
		CharacterSheetDisplay _parent;
		D20RulesEngine.D20Workspace _workspace;
		/// <summary>
		/// Saved row names in row order, with "&lt;empty slot&gt;" possibly repeated.
		/// </summary>
		List<string> _selectedWeapons;
		#endregion

		public BasicAttackHolder(CharacterSheetDisplay parent,
			List<string> selections,
			string powerName,
			bool isBlank) //powerName is not filled when done for power matrix; need to be filled for power cards
		{
			_parent = parent;
			_workspace = parent.Workspace;
			// A non-null argument is kept as the same list object, so clearing and refilling it
			// here also changes the caller's list; null gives a fresh empty list, which the
			// builders treat as no saved choices.
			_selectedWeapons = (selections == null) ? new List<string>() : selections;
            _powerName = powerName;

			// A null or empty power name builds the basic-attack list; any other name builds rows
			// for that power's card.
			if (String.IsNullOrEmpty(powerName))
				InitBasicAttackList();
			else
				InitWeaponsFromPower();
		}

		public BasicAttackHolder(CharacterSheetDisplay parent,
			List<string> selections)
			: this(parent, selections, null, false)
		{
		}

		public BasicAttackHolder(CharacterSheetDisplay parent,
			List<string> selections,
			bool isBlank)
			: this(parent, selections, null, isBlank)
		{
		}

		/// <summary>
		/// updates based on new information in the workspace
		/// </summary>
		public void Update()
		{
			// Because the list is cleared first, a rebuild with neither basic_attack_panel nor
			// PowerCard set leaves it null.
			_basicAttackWeaponsToDisplay = null;
			InitializeWeaponList();
		}

		/// <summary>
		/// Stores latest changes by user; Needs to be called when Basic Attack selection is closed by the user. 
		/// </summary>
		public void SaveSelections()
		{
			// Names are written in display order and duplicates are kept, so several ticked empty
			// slots are stored as repeated "<empty slot>" entries that InitBasicAttackList counts
			// back.
			_selectedWeapons.Clear();
			foreach (WeaponSelection ws in _basicAttackWeaponsToDisplay)
			{
				if(ws!=null && ws.Selected)
					_selectedWeapons.Add(ws.ItemName);
			}
		}

		public int GetSelectedCount()
		{
			return _selectedWeapons.Count;
		}

		public string GetSelectedWeaponsString()
		{
			// Joins names with colons, e.g. ["Dagger", "Unarmed (Melee)"] gives "Dagger:Unarmed
			// (Melee)"; no names gives an empty string.
			StringBuilder sb = new StringBuilder(String.Empty);
			foreach (string s in _selectedWeapons)
			{
				if (sb.Length > 0)
					sb.Append(":");
				sb.Append(s);
			}
			return sb.ToString();
		}

		public List<string> GetSelectedWeaponsList()
		{
			// Returns the live list, not a copy, so changes made by the caller alter the saved
			// selection.
			return _selectedWeapons;
		}

		public XElement GetLayoutXml()
		{
			// Produces e.g. <WeaponSelections><WeaponSelection Name="Dagger"
			// /></WeaponSelections>, the shape SetLayoutXml reads back.
			XElement xe = new XElement("WeaponSelections");
			foreach (string s in _selectedWeapons)
			{
				xe.Add(new XElement("WeaponSelection", new XAttribute("Name", s)));
			}
			return xe;
		}

		public void SetLayoutXml(XElement xe)
		{
			// Clearing before the check means a null or differently named element leaves no saved
			// choices and skips the rebuild.
			_selectedWeapons.Clear();
			if (xe == null || xe.Name != "WeaponSelections")
				return;

			foreach (XElement e in xe.Elements("WeaponSelection"))
			{
				// Each child needs a Name attribute; without one Attribute returns null and this
				// line throws.
				_selectedWeapons.Add(e.Attribute("Name").Value);
			}
			// The rebuild applies the loaded names to rows; the basic-attack builder then drops
			// names that match no row.
			InitializeWeaponList();
		}

		public int PopulateBasicAttackSelectionPanel()
		{
			int rc = 0;

			if (this._basicAttackWeaponsToDisplay == null)
				InitializeWeaponList();

			_parent.BasicAttackWeaponSelectionList.ItemsSource = _basicAttackWeaponsToDisplay;
			// A null basic_attack_panel is taken to mean a power card, so the label names
			// _powerName.
			_parent.BasicAttackSelectionLabel.Content = (basic_attack_panel == null) ? ("Select which weapons you would like to appear\non the " + _powerName + " card.") : ("Use this window to select the weapons you'd\nlike to show in your Basic Attack area.");

			return rc;
		}

		#region Local Routines
		private int InitializeWeaponList()
		{
			// basic_attack_panel wins when both are set; with neither set, nothing is built and 0
			// is returned.
			if (basic_attack_panel != null)
				return InitBasicAttackList();
			else if (PowerCard != null)
				return InitWeaponsFromPower();
			return 0;
		}

		private unsafe int InitBasicAttackList() //found at startup
		{

			// IterateWeapons is walked from null, each call taking the previous weapon, until it
			// returns null.
			D20RulesEngine.CharLoot* currentWeapon = null;
			int rc = 0;

			bool isblank = this._parent.IsBlankSheet;
			// Any saved name at all switches every row from default selection to name matching.
			bool hasTrackerSelection = this._selectedWeapons.Count > 0;

			//rebuilding
			_basicAttackWeaponsToDisplay = new List<WeaponSelection>();

			// power block first
			while (null != (currentWeapon = _workspace.IterateWeapons(currentWeapon)))
			{
				if (_workspace.CharLootCount(currentWeapon) < 1)	//this weapon is of 0 quantity on the char sheet, skip it
					continue;

				D20RulesEngine.RulesElement* currentWeaponPower = _workspace.DefaultPower(currentWeapon);
				// A zero pointer means the weapon has no default power, so it gets no row.
				if (0 != (uint)currentWeaponPower)
				{
					string weapPow = _workspace.RulesElementName(currentWeaponPower);
					string newItemName = String.Empty;

					// Dual weapons get two rows, each with the power DefaultPower picks for the
					// melee or ranged preference; this branch does not call IsValidPowerCombo.
					if (_workspace.IsDualWeapon(currentWeapon))
					{
						D20RulesEngine.RulesElement* mp = _workspace.DefaultPower(currentWeapon, D20RulesEngine.D20Workspace.PREFER_MELEE);
						newItemName = _workspace.CharLootName(currentWeapon) + " (Melee)";
						WeaponSelection ws1 = new WeaponSelection(_workspace, newItemName, currentWeapon, mp);
						// As in the single-weapon branch, saved choices decide when they exist.
						// Otherwise rows added while the list holds fewer than four entries
						// start selected on a non-blank sheet.
						ws1.Selected = hasTrackerSelection ? _selectedWeapons.Contains(newItemName) : (!isblank && this._basicAttackWeaponsToDisplay.Count < 4);
						this._basicAttackWeaponsToDisplay.Add(ws1);

						D20RulesEngine.RulesElement* rp = _workspace.DefaultPower(currentWeapon, D20RulesEngine.D20Workspace.PREFER_RANGE);
						weapPow = _workspace.RulesElementName(rp);
						// Example: for weapon "Dagger", a ranged power named "Ranged Basic Attack"
						// gives "Dagger (Range)", while any other power name P gives "P (Dagger)".
						newItemName = "Ranged Basic Attack" == weapPow ? _workspace.CharLootName(currentWeapon) + " (Range)" : weapPow + " (" + _workspace.CharLootName(currentWeapon) + ")";
						ws1 = new WeaponSelection(_workspace, newItemName, currentWeapon, rp);
						ws1.Selected = hasTrackerSelection ? _selectedWeapons.Contains(newItemName) : (!isblank && this._basicAttackWeaponsToDisplay.Count < 4);
						this._basicAttackWeaponsToDisplay.Add(ws1);
					}
					else
					{
						// Any power name containing "Basic" shows the bare weapon name; other
						// powers show e.g. "P (Longsword)".
						if (weapPow.Contains("Basic"))
							newItemName = _workspace.CharLootName(currentWeapon);
						else
							newItemName = weapPow + " (" + _workspace.CharLootName(currentWeapon) + ")";

						if (_workspace.IsValidPowerCombo(currentWeapon, currentWeaponPower))
						{
							WeaponSelection ws = new WeaponSelection(_workspace, newItemName, currentWeapon, currentWeaponPower);
							if (hasTrackerSelection)
								ws.Selected = _selectedWeapons.Contains(newItemName);
							else
								ws.Selected = !isblank && this._basicAttackWeaponsToDisplay.Count < 4;
							_basicAttackWeaponsToDisplay.Add(ws);
						}
					}
				}
			}

			// now unarmed
			D20RulesEngine.RulesElement* meleePowerPtr = _workspace.FindRulesElement("Melee Basic Attack", _workspace.StockTypePower());
			// Unarmed rows exist only if the engine has the stock basic attack powers, and they
			// carry a null weapon.
			if (0 != (uint)meleePowerPtr)
			{
				WeaponSelection wsm = new WeaponSelection(_workspace, "Unarmed (Melee)", null, meleePowerPtr);
				// Worked case without saved names on a non-blank sheet: three single weapons fill
				// rows 0 to 2, all selected; Unarmed (Melee) is added at count 3 and is selected;
				// Unarmed (Range) is added at count 4 and is not.
				wsm.Selected = hasTrackerSelection ? _selectedWeapons.Contains(wsm.ItemName) : (!isblank && _basicAttackWeaponsToDisplay.Count < 4);
				_basicAttackWeaponsToDisplay.Add(wsm);
			}
			D20RulesEngine.RulesElement* rangedPowerPtr = _workspace.FindRulesElement("Ranged Basic Attack", _workspace.StockTypePower());
			if (0 != (uint)rangedPowerPtr)
			{
				WeaponSelection wsr = new WeaponSelection(_workspace, "Unarmed (Range)", null, rangedPowerPtr);
				wsr.Selected = hasTrackerSelection ? _selectedWeapons.Contains(wsr.ItemName) : (!isblank && _basicAttackWeaponsToDisplay.Count < 4);
				_basicAttackWeaponsToDisplay.Add(wsr);
			}

			// save off any empty weapons, we need to select correct slots, so we need to know how many empty ones we had to find
			int nEmptyWeapons = 0;
			if (hasTrackerSelection)
			{
				foreach (string s in _selectedWeapons)
				{
					// Empty slots share one name and cannot be matched to a particular row, so
					// only their number is kept.
					if ("<empty slot>" == s)
						nEmptyWeapons++;
				}
			}

			// add in some blank spaces
			for (int i = 0; i < 4; i++)
			{
				WeaponSelection wsb = new WeaponSelection("<empty slot>");
				// With saved names, the first n slots are ticked, where n is the saved count and
				// at most four take effect. Without saved names, a blank sheet ticks all four
				// slots. Otherwise the slots top the ticked rows up to four; e.g. with two real
				// rows, slots one and two are ticked as the count goes 2, 3, then stops at 4.
				if (hasTrackerSelection)
					wsb.Selected = nEmptyWeapons-- > 0;
				else
					wsb.Selected = isblank || _basicAttackWeaponsToDisplay.Count < 4;
				_basicAttackWeaponsToDisplay.Add(wsb);
			}

			// With saved choices, they are rewritten from the rebuilt rows: names that no longer
			// exist drop out. With none, the list stays empty, so defaults are recomputed next time.
			if (hasTrackerSelection)
				this.SaveSelections();

			return rc;
		}

		private unsafe int InitWeaponsFromPower()
		{

			// The reset happens before the early returns, so a missing or unknown power leaves an
			// empty list instead of stale rows.
			this._basicAttackWeaponsToDisplay = new List<WeaponSelection>();

			if (String.IsNullOrEmpty(this._powerName))
				return 0;

			// The power is looked up by name among stock powers only.
			D20RulesEngine.RulesElement* pwrPtr = this._workspace.FindRulesElement(this._powerName, this._workspace.StockTypePower());
			if (0 == (uint)pwrPtr)
				return 0;

			CharLoot* currentLoot = null;
			int rc = 0;
			// Unlike the basic-attack builder, saved names here only add to the selection:
			// showAll, equipped and default weapons are ticked regardless.
			bool hasTrackerSelection = this._selectedWeapons.Count > 0;
			string newItemName = String.Empty;
			this._basicAttackWeaponsToDisplay = new List<WeaponSelection>();

			bool showAll = this._parent.ShowAllWeaponsForCards;

			// The weapon the engine assigns to this power by default; its rows go to the front.
			CharLoot* original_default = _workspace.DefaultWeapon(pwrPtr);
			int insertpos = 0;
			// insertpos counts the default rows at the front and equippos counts the equipped rows
			// right after them; all other rows are appended. Example: iterating A (plain), B
			// (equipped), C (default), D (equipped) gives C, B, D, A.
			int equippos = 0;
			// power block first
			while (null != (currentLoot = this._workspace.IterateWeapons(currentLoot)))
			{
				if (this._workspace.CharLootCount(currentLoot) < 1) //this weapon is of 0 quantity on the char sheet, skip it
					continue;
				// Weapons that do not form a valid combination with this power get no row.
				if (!this._workspace.IsValidPowerCombo(currentLoot, pwrPtr))
					continue;
				bool isEquipped = (this._workspace.CharLootEquip(currentLoot) > 0);
				bool isDefault = (currentLoot == original_default);
				// Two rows, melee and range, appear only when both the power and the weapon are
				// dual; both rows carry the same power pointer.
				if (this._workspace.IsDualPower(pwrPtr) && this._workspace.IsDualWeapon(currentLoot))
				{
					newItemName = _workspace.CharLootName(currentLoot) + " (Melee)";
					WeaponSelection ws1 = new WeaponSelection(_workspace, newItemName, currentLoot, pwrPtr);
					ws1.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(newItemName)) || isEquipped || isDefault;
					// A weapon that is both default and equipped goes into the default block.
					if (isDefault)
						this._basicAttackWeaponsToDisplay.Insert(insertpos++, ws1);
					else if (isEquipped)
						this._basicAttackWeaponsToDisplay.Insert(insertpos + equippos++, ws1);
					else
						this._basicAttackWeaponsToDisplay.Add(ws1);

					newItemName = _workspace.CharLootName(currentLoot) + " (Range)";
					ws1 = new WeaponSelection(_workspace, newItemName, currentLoot, pwrPtr);
					ws1.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(newItemName)) || isEquipped || isDefault;
					if (isDefault)
						this._basicAttackWeaponsToDisplay.Insert(insertpos++, ws1);
					else if (isEquipped)
						this._basicAttackWeaponsToDisplay.Insert(insertpos + equippos++, ws1);
					else
						this._basicAttackWeaponsToDisplay.Add(ws1);
				}
				else
				{
					newItemName = _workspace.CharLootName(currentLoot);
					WeaponSelection ws = new WeaponSelection(_workspace, newItemName, currentLoot, pwrPtr);
					ws.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(newItemName)) || isEquipped || isDefault;
					if (isDefault)
						this._basicAttackWeaponsToDisplay.Insert(insertpos++, ws);
					else if (isEquipped)
						this._basicAttackWeaponsToDisplay.Insert(insertpos + equippos++, ws);
					else
						this._basicAttackWeaponsToDisplay.Add(ws);
				}
			}

			// now special unarmed case
			string keywd = _workspace.RulesElementField(pwrPtr, "Keywords");
			// Unarmed rows need a Weapon or Implement keyword and unarmed stats from the engine;
			// they are appended last and are ticked only by showAll or a saved name.
			bool isWeaponPower = (!String.IsNullOrEmpty(keywd)) && (keywd.Contains("Weapon") || keywd.Contains("Implement"));
			D20PowerStats stats = _workspace.PowerStats(null, pwrPtr, D20RulesEngine.D20Workspace.UNARMED);
			if (null != stats)
			{
				// only show unarmed on powers which use a weapon or implement
				if (isWeaponPower)
				{
					if (this._workspace.IsDualPower(pwrPtr))
					{
						WeaponSelection wsm = new WeaponSelection(_workspace, "Unarmed (Melee)", null, pwrPtr);
						wsm.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(wsm.ItemName));
						_basicAttackWeaponsToDisplay.Add(wsm);
						WeaponSelection wsr = new WeaponSelection(_workspace, "Unarmed (Range)", null, pwrPtr);
						wsr.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(wsr.ItemName));
						_basicAttackWeaponsToDisplay.Add(wsr);
					}
					else
					{
						WeaponSelection wsn = new WeaponSelection(_workspace, "Unarmed", null, pwrPtr);
						wsn.Selected = showAll || (hasTrackerSelection && _selectedWeapons.Contains(wsn.ItemName));
						_basicAttackWeaponsToDisplay.Add(wsn);
					}
				}
			}
			// Defaults are stored only when nothing was saved; existing saved names stay as they
			// were, including names with no matching row.
			if(!hasTrackerSelection)
				this.SaveSelections();
			return rc;
		}
		#endregion
	}
}
