/*
 * Represents one selectable row: a display name, an optional weapon and an optional power, with
 * Selected written through the base class's UpdatePropertyValue. The weapon is held as a
 * CharLootID and looked up again with FindLoot on every read, while the power pointer is kept as
 * given. Attack bonus, damage and defense text are worked out from the workspace the first time
 * any of the three is read and then kept, so a row shows its stats as of that first read.
 */
using System;
using System.Dynamic;
using System.Security;
using System.Windows.Controls;
using DataBinding;

namespace CharTracker
{
	public class WeaponSelection : NotifyPropertyChangedBase, IOwnedObject 
	{
		private string _itemname;
		private bool _selected;

		public object Owner { get; set; }

		public string ItemName { get { return _itemname; } }
		public bool Selected
		{
			get { return _selected; }
			set { this.UpdatePropertyValue("Selected", ref _selected, value); }
		}

		public unsafe D20RulesEngine.RulesElement* Power { get; set; }

		public unsafe D20RulesEngine.CharLoot* Weapon 
		{ 
			get
			{
				if (this.weaponID != null)
					return this.ws.FindLoot(this.weaponID);

				return null;
			}

			set
			{
				if (this.ws != null && null != value)
					this.weaponID = new D20RulesEngine.CharLootID(this.ws, value);
				else
					this.weaponID = null;
			}
		}

		private bool _statsBuilt = false;
		private D20RulesEngine.D20Workspace ws;
		private D20RulesEngine.CharLootID weaponID;

		//weapon==null indicates unarmed
		public unsafe WeaponSelection(D20RulesEngine.D20Workspace ws, string n, D20RulesEngine.CharLoot* weap, D20RulesEngine.RulesElement* pow)
		{
			// ws has to be set before Weapon, because the setter needs it to build the ID; the
			// one-argument constructor passes a null workspace, so empty-slot rows never hold a
			// weapon.
			this.ws = ws;

			_itemname = n;
			this.Weapon = weap;
			this.Power = pow;
			Selected = false;
		}

		public unsafe WeaponSelection(string n) 
			:this(null, n, null, null)
		{

		}

		private string _attackBonus;
		public string AttackBonus
		{
			get
			{
				BuildStats();
				return _attackBonus;
			}
			protected set { _attackBonus = value; }
		}

		private string _attackDamage;
		public string AttackDamage
		{
			get
			{
				BuildStats();
				return _attackDamage;
			}
			protected set { _attackDamage = value; }
		}

		private string _defenseType;
		public string DefenseType
		{
			get
			{
				BuildStats();
				return _defenseType;
			}
			protected set { _defenseType = value; }
		}

		private unsafe void BuildStats()
		{
			if (_statsBuilt)
				return;

			if (null != this.Power)
			{
				// A null weapon asks the engine for unarmed stats.
				uint uw = null == this.Weapon ? D20RulesEngine.D20Workspace.UNARMED : D20RulesEngine.D20Workspace.NONE;
				D20RulesEngine.D20PowerStats stats = this.ws.PowerStats(this.Weapon, this.Power, uw);
				if (null != stats)
				{
					this.AttackBonus = stats.attack.ToString();
					this.AttackDamage = stats.damage;
					this.DefenseType = PowerCardBasic.GetAbbreviatedDefenseString(stats.defense, true);
				}
				else
				{
					this.AttackBonus = String.Empty;
					this.AttackDamage = String.Empty;
					this.DefenseType = String.Empty;
				}
			}
			else
			{
				this.AttackBonus = String.Empty;
				this.AttackDamage = String.Empty;
				this.DefenseType = String.Empty;
			}

			// This is set on every path, so later reads never recompute.
			_statsBuilt = true; 
		}
	}
}
