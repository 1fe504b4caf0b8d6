/*
 * Holds the computed attack, damage, healing and defense figures for one power, together with the
 * weapons and rules element involved. Two unmanaged bonus lists keep the maximum bonus for each
 * damage type and each attack type. The indexed accessors read names and values from these lists.
 * When a list is null they return 0 or "", so callers can loop up to the count without null
 * checks. Dispose frees both lists and the keyword set and clears their pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using std;
using System.Runtime.CompilerServices;

namespace D20RulesEngine
{
	public class D20PowerStats : IDisposable
	{
		public int attack;

		public string damage;

		public string damage_type;

		public string attack_stat;

		public string orig_attack_stat;

		public bool damage_stat;

		public string defense;

		public string healing;

		public string hit_components;

		public string dmg_components;

		public string healing_components;

		public List<NameIntPair> hit_component_list;

		public List<NameIntPair> dmg_component_list;

		public string conditions;

		/// <summary>
		/// The weapon and power pointers are not freed by Dispose, unlike the bonus lists and the
		/// keyword set.
		/// </summary>
		public unsafe CharLoot * mainhandWeapon;

		public unsafe CharLoot * offhandWeapon;

		public unsafe RulesElement * power;

		/// <summary>
		/// Owned by this object and freed in ReleaseResources. Its entries are read by index
		/// through DmgBonusName and DmgBonus.
		/// </summary>
		public unsafe BonusList * dmg_type_max;

		public unsafe BonusList * att_type_max;

		public unsafe KeywordSet * keywords;

		public unsafe uint DmgBonusCount()
		{
			uint num;
			if (dmg_type_max == null)
			{
				num = 0;
			}
			else
			{
				// A missing list counts as 0 entries, which stops caller loops at once.
				num = Module1.GetSizedCount(dmg_type_max);
			}
			return num;
		}

		public unsafe uint AttBonusCount()
		{
			uint num;
			if (att_type_max == null)
			{
				num = 0;
			}
			else
			{
				num = Module1.GetSizedCount(att_type_max);
			}
			return num;
		}

		public unsafe string DmgBonusName(uint index)
		{
			string result;
			if (dmg_type_max == null)
			{
				result = "";
			}
			else
			{
				// The index is not range-checked here; it goes straight to GetBonusName.
				result = Module1.GetBonusName(dmg_type_max, index);
			}
			return result;
		}

		public unsafe string AttBonusName(uint index)
		{
			string result;
			if (att_type_max == null)
			{
				result = "";
			}
			else
			{
				result = Module1.GetBonusName(att_type_max, index);
			}
			return result;
		}

		public unsafe int DmgBonus(uint index)
		{
			int result;
			if (dmg_type_max == null)
			{
				result = 0;
			}
			else
			{
				result = Module1.GetBonusValue(dmg_type_max, index);
			}
			return result;
		}

		public unsafe int AttBonus(uint index)
		{
			int result;
			if (att_type_max == null)
			{
				result = 0;
			}
			else
			{
				result = Module1.GetBonusValue(att_type_max, index);
			}
			return result;
		}

		private unsafe void ReleaseResources()
		{
			// Each pointer is nulled after freeing, so a repeated Dispose hands FreeBonusList null
			// rather than a freed list.
			Module1.FreeBonusList(att_type_max);
			att_type_max = null;
			Module1.FreeBonusList(dmg_type_max);
			dmg_type_max = null;
			// The keyword pointer is cleared before DestroyObject runs, and only a non-null set is
			// destroyed.
			KeywordSet* ptr = keywords;
			keywords = null;
			if (ptr != null)
			{
				Module1.DestroyObject(ptr, 1u);
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
