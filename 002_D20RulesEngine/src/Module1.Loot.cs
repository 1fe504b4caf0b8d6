using D20RulesEngine;
using System;
using System.Runtime.InteropServices;

// Loot helpers of the rules engine: the loot record (D20Character.loot, what a character file
// holds) and its tally (D20Character.cloot_tmp, rebuilt on every update and read by the sheet).
internal partial class Module1
{
	// Frees the tally entries. They share the record's elements, so only the entries go.
	internal unsafe static void ResetLootState(D20Character* character)
	{
		while (character->cloot_tmp != null)
		{
			CharLoot* next = character->cloot_tmp->next;
			free(character->cloot_tmp);
			character->cloot_tmp = next;
		}
	}

	/// <summary>
	/// Runs after TallyLoot: marks house-ruled loot (and equipped house-ruled loot), makes the rules of equipped loot count and
	/// adds the weight of everything carried to the "Weight" stat.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessLoot(D20Workspace ws)
	{
		double weight = 0;
		for (CharLoot* loot = ws.character->cloot_tmp; loot != null; loot = loot->next)
		{
			RulesElement* @base = GetCharElementRules(loot->base_elem);
			RulesElement* ench = GetCharElementRules(loot->enchant_elem);
			loot->base_houserule = (byte)((@base != null && @base->houserule != 0) || (ench != null && ench->houserule != 0) ? 1 : 0);
			loot->houserule_equipped = (byte)(loot->base_houserule != 0 && loot->equip_count > 0 ? 1 : 0);
			weight += ws.CharLootWeight(loot) * loot->count;
			if (loot->equip_count > 0 && @base != null)
				ApplyElementStats(ws, loot->base_elem, ws.LatestLevel());
			if (loot->equip_count > 0 && ench != null)
				ApplyElementStats(ws, loot->enchant_elem, ws.LatestLevel());
		}
		fixed (char* stat = "Weight")
			AddStatValue(ws, stat, (int)Math.Round(weight));
		return true;
	}

	// A loot entry of the list whose base and enchantment have the IDs of lootID.
	internal unsafe static CharLoot* FindLootInList(D20Workspace ws, CharLootID lootID, CharLoot* list)
	{
		if (lootID == null)
			return null;
		for (CharLoot* loot = list; loot != null; loot = loot->next)
		{
			if (SameLootID(ws, GetCharElementRules(loot->base_elem), lootID.baseID) && SameLootID(ws, GetCharElementRules(loot->enchant_elem), lootID.enchantID))
				return loot;
		}
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SameLootID(D20Workspace ws, RulesElement* elem, string id)
	{
		return (elem == null) ? id == null : string.Equals(ws.RulesElementID(elem), id, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The name of an item made of a base item and an enchantment: the enchantment's name with its
	/// item kind ("Weapon", "Armor") replaced by the base item's name, as "Keen Edge Broadsword +1";
	/// otherwise the two names side by side.
	/// </summary>
	internal unsafe static string GetLootNameOrDefault(D20Workspace ws, RulesElement* @base, RulesElement* enchant)
	{
		if (enchant == null)
			return (@base == null) ? "" : ws.RulesElementName(@base);
		string name = ws.RulesElementName(enchant);
		if (@base == null)
			return name;
		string kind = ws.RulesElementField(enchant, "Magic Item Type");
		int at = (kind.Length > 0) ? name.IndexOf(kind, StringComparison.OrdinalIgnoreCase) : -1;
		if (at >= 0)
			return name.Substring(0, at) + ws.RulesElementName(@base) + name.Substring(at + kind.Length);
		return name + " " + ws.RulesElementName(@base);
	}

	// A name given with SetCharLootName, else the default name.
	internal unsafe static string GetLootName(D20Workspace ws, CharLoot* loot)
	{
		string name = ws.GetTextString(GetLootKey(ws, loot, "LOOT_NAME_"));
		return (name.Length > 0) ? name : GetLootNameOrDefault(ws, GetCharElementRules(loot->base_elem), GetCharElementRules(loot->enchant_elem));
	}

	/// <summary>
	/// Where an equipped item is shown: hand items in "Main Hand" (the _INTERNAL_MainHandWeapon
	/// item or a one-handed one) or "Off Hand", two-handed ones in "two-hands", as is a versatile
	/// main-hand weapon while the VERSATILE_TWO_HANDED text string is "1", the rest in their item
	/// slot. Unequipped items have no slot.
	/// </summary>
	internal unsafe static string GetLootSlot(D20Workspace ws, CharLoot* loot)
	{
		string slot = ws.CharLootItemSlot(loot);
		if (loot->equip_count < 1 || slot == "two-hands")
			return (loot->equip_count < 1) ? "" : slot;
		if (slot == "one-hand" || (slot == "off-hand" && GetLootName(ws, loot) == ws.GetTextString("_INTERNAL_MainHandWeapon")))
			return (ws.GetTextString(RULE.VERSATILE_TWO_HANDED) == "1" && ws.RulesElementField(ws.CharLootBase(loot), "Properties").IndexOf("Versatile", StringComparison.OrdinalIgnoreCase) >= 0) ? "two-hands" : "Main Hand";
		return (slot == "off-hand") ? "Off Hand" : slot;
	}

	// The text-string key of a loot entry's note.
	internal unsafe static string GetLootNoteKey(D20Workspace ws, CharLoot* loot)
	{
		return GetLootKey(ws, loot, "LOOT_NOTE_");
	}

	internal unsafe static string GetLootKey(D20Workspace ws, CharLoot* loot, string prefix)
	{
		RulesElement* ench = GetCharElementRules(loot->enchant_elem);
		return prefix + ws.RulesElementID(GetCharElementRules(loot->base_elem)) + ((ench == null) ? "" : "+" + ws.RulesElementID(ench));
	}

	// Copies what the sheet edits on a tally entry back to the record entry of the same item.
	internal unsafe static void UpdateLootRecord(D20Workspace ws, CharLoot* loot)
	{
		for (CharLoot* rec = ws.character->loot; rec != null; rec = rec->next)
		{
			if (rec != loot && rec->base_elem == loot->base_elem && rec->enchant_elem == loot->enchant_elem)
			{
				rec->weight = loot->weight;
				rec->is_silver = loot->is_silver;
				rec->show_power_card = loot->show_power_card;
				rec->augment_of = loot->augment_of;
			}
		}
		MarkCharacterDirty(ws.character);
	}

	/// <summary>
	/// The item itself when it is an implement: an item counted as one (_ImplementEquiv), or one
	/// whose group or magic item type is an implement kind.
	/// </summary>
	internal unsafe static RulesElement* FindImplement(D20Workspace ws, RulesElement* item)
	{
		string[] kinds = { "Implement", "Staff", "Wand", "Rod", "Orb", "Holy Symbol", "Tome", "Totem", "Ki Focus" };
		if (item == null)
			return null;
		if (ws.RulesElementField(item, "_ImplementEquiv").Length > 0 || Array.IndexOf(kinds, ws.RulesElementField(item, "Group")) >= 0 || Array.IndexOf(kinds, ws.RulesElementField(item, "Magic Item Type")) >= 0)
			return item;
		return null;
	}

	// True for the element types kept as loot.
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsTrackedDType(D20Workspace ws, RulesElement* elem)
	{
		if (elem == null)
			return false;
		D20Type* t = elem->type;
		return t == ws.db->type_weapon || t == ws.db->type_armor || t == ws.db->type_gear || t == ws.db->type_magicitem || t == ws.db->type_ritual || t == ws.db->type_ritscroll;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsValidLootElementType(D20Workspace ws, RulesElement* elem)
	{
		return IsTrackedDType(ws, elem);
	}

	// The text of the first class's "Implements" field (the implements the class starts with).
	internal unsafe static char* GetClassImplementsText(D20Workspace ws, int flags)
	{
		CharElement* cls = ws.IterateCharElements(null, ws.db->type_class);
		string text = (cls == null) ? "" : ws.RulesElementField(GetCharElementRules(cls), "Implements");
		return (text.Length == 0) ? null : InternString(ws.table, text);
	}

	// The first item of a comma list, trimmed.
	internal unsafe static char* GetFirstListItem(D20Workspace ws, char* text)
	{
		return InternString(ws.table, new string(text).Split(',')[0].Trim());
	}

	/// <summary>
	/// The item the character starts with (GetDefaultLootText) when it is loot, not yet held and,
	/// when paying, affordable.
	/// </summary>
	internal unsafe static RulesElement* FindPendingStartingLoot(D20Workspace ws, [MarshalAs(UnmanagedType.U1)] bool pay)
	{
		char* text = GetDefaultLootText(ws);
		RulesElement* elem = (text == null) ? null : ws.FindRulesElement(new string(text), null);
		if (elem == null || !ws.IsValidLoot(elem, null) || ws.FindLoot(elem, null) != null)
			return null;
		return (pay && !CanAffordLoot(ws, elem, null)) ? null : elem;
	}

	/// <summary>
	/// Equips the first carried weapon the character is proficient with and the first such armor,
	/// when nothing of the kind is equipped; the first equipped weapon becomes the main-hand one.
	/// </summary>
	internal unsafe static void EquipStartingWeapons(D20Workspace ws, [MarshalAs(UnmanagedType.U1)] bool pay)
	{
		D20Type*[] kinds = { ws.db->type_weapon, ws.db->type_armor };
		foreach (D20Type* kind in kinds)
		{
			CharLoot* pick = null;
			for (CharLoot* loot = ws.character->cloot_tmp; loot != null; loot = loot->next)
			{
				RulesElement* @base = GetCharElementRules(loot->base_elem);
				if (@base == null || @base->type != kind || loot->count < 1)
					continue;
				if (loot->equip_count > 0)
				{
					pick = null;
					break;
				}
				if (pick == null && ws.IsProficient(@base, null))
					pick = loot;
			}
			if (pick != null)
				ws.AddLoot(GetCharElementRules(pick->base_elem), GetCharElementRules(pick->enchant_elem), 0, 1);
		}
		ws.Update();
		char* mainhand = FindCarriedLootText(ws);
		if (mainhand != null)
			ws.SetTextString("_INTERNAL_MainHandWeapon", new string(mainhand));
	}

	// A house rule taken out of the campaign no longer counts as one.
	internal unsafe static void UnapplyHouserule(D20Workspace ws, RulesElement* elem)
	{
		elem->houserule = 0;
	}
}
