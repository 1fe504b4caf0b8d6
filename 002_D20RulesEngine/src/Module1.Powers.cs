using D20RulesEngine;
using System;
using std;

// Power stats helpers (bonus lists, default weapon and power) and the beast companion's figures.
internal partial class Module1
{
	/// <summary>
	/// Adds a bonus to a list of bonuses by type, making the list on the first add. Bonuses of one
	/// named type (any case) don't stack: the larger is kept. Untyped bonuses (no name) add up.
	/// The list keeps its own copy of the name.
	/// </summary>
	internal unsafe static void AddBonus(BonusList** list, char* type, int value)
	{
		if (*list == null)
		{
			*list = (BonusList*)malloc((uint)sizeof(BonusList));
			(*list)->head = (ListNodeTypes._Node*)malloc((uint)sizeof(ListNodeTypes._Node));
			(*list)->head->next = (*list)->head->prev = (*list)->head;
			(*list)->size = 0;
		}
		ListNodeTypes._Node* head = (*list)->head;
		for (ListNodeTypes._Node* node = head->next; node != head; node = node->next)
		{
			char* name = GetStringTableText(&node->value->type);
			if (name == type || (name != null && type != null && _wcsicmp(name, type) == 0))
			{
				node->value->value = (type == null || *type == '\0') ? node->value->value + value : Math.Max(node->value->value, value);
				return;
			}
		}
		ListNodeTypes._Node* add = (ListNodeTypes._Node*)malloc((uint)sizeof(ListNodeTypes._Node));
		add->value = (StatMax*)malloc((uint)sizeof(StatMax));
		add->value->type.text = (type == null) ? null : StrdupManaged(new string(type));
		add->value->value = value;
		add->value->has_value = 1;
		add->next = head;
		add->prev = head->prev;
		head->prev->next = add;
		head->prev = add;
		(*list)->size++;
	}

	internal unsafe static uint GetSizedCount(BonusList* list)
	{
		return list->size;
	}

	internal unsafe static StatMax* GetBonus(BonusList* list, uint index)
	{
		ListNodeTypes._Node* node = list->head->next;
		while (index-- > 0 && node != list->head)
			node = node->next;
		return (node == list->head) ? null : node->value;
	}

	internal unsafe static string GetBonusName(BonusList* list, uint index)
	{
		StatMax* bonus = GetBonus(list, index);
		return (bonus == null) ? "" : new string(GetStringTableText(&bonus->type));
	}

	internal unsafe static int GetBonusValue(BonusList* list, uint index)
	{
		StatMax* bonus = GetBonus(list, index);
		return (bonus == null) ? 0 : bonus->value;
	}

	internal unsafe static void FreeBonusList(BonusList* list)
	{
		if (list == null)
			return;
		ListNodeTypes._Node* node = list->head->next;
		while (node != list->head)
		{
			ListNodeTypes._Node* next = node->next;
			if (node->value->type.text != null)
				free(node->value->type.text);
			free(node->value);
			free(node);
			node = next;
		}
		free(list->head);
		free(list);
	}

	// The keyword set holds nothing of its own; flag 1 frees it.
	internal unsafe static void* DestroyObject(KeywordSet* p, uint flags)
	{
		if ((flags & 1u) != 0u)
			free(p);
		return p;
	}

	/// <summary>
	/// The equipped weapon or implement the power is used with: the main-hand weapon when it
	/// fits, else the first that fits; null when none does.
	/// </summary>
	internal unsafe static CharLoot* FindDefaultWeapon(D20Workspace ws, RulesElement* power)
	{
		CharLoot* found = null;
		for (CharLoot* loot = ws.IterateWeapons(null); loot != null; loot = ws.IterateWeapons(loot))
		{
			if (loot->equip_count < 1 || !ws.IsValidPowerCombo(loot, power))
				continue;
			if (ws.CharLootName(loot) == ws.GetTextString("_INTERNAL_MainHandWeapon"))
				return loot;
			if (found == null)
				found = loot;
		}
		return found;
	}

	/// <summary>
	/// The basic attack a weapon makes: the melee one for a melee weapon unless PREFER_RANGE is
	/// given, the ranged one for a ranged or thrown weapon unless PREFER_MELEE is given.
	/// </summary>
	internal unsafe static RulesElement* FindDefaultPower(D20Workspace ws, CharLoot* weapon, uint flags)
	{
		RulesElement* @base = (weapon == null) ? null : ws.CharLootBase(weapon);
		if (@base == null || @base->type != ws.db->type_weapon)
			return null;
		if (ws.IsMeleeWeapon(@base) && (flags & D20Workspace.PREFER_RANGE) == 0)
			return ws.FindRulesElement("Melee Basic Attack", ws.db->type_power);
		if (ws.IsRangedWeapon(@base) && (flags & D20Workspace.PREFER_MELEE) == 0)
			return ws.FindRulesElement("Ranged Basic Attack", ws.db->type_power);
		return null;
	}

	// The companion's stat: the sum of its ALLY., COMPANION. and beast-type stats.
	internal unsafe static int BeastStat(D20Workspace ws, string stat)
	{
		fixed (char* name = stat)
			return CompanionStatBlock.GetCompanionStat(ws, name, BeastBlock.BEAST_STRING);
	}

	internal unsafe static RulesElement* BeastElement(D20Workspace ws)
	{
		return ws.CharToRulesElement(ws.IterateCharElements(null, ws.db->type_companion));
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool HasCharacterElements(D20Workspace ws)
	{
		return BeastElement(ws) != null;
	}

	// i: 0..5 = Strength, Constitution, Dexterity, Intelligence, Wisdom, Charisma.
	internal unsafe static uint ComputeBeastAbilityScore(D20Workspace ws, uint i)
	{
		return (uint)Math.Max(0, BeastStat(ws, ScoreNames[i]));
	}

	// The character's level plus the companion's "Attack Bonus" stat.
	internal unsafe static uint ComputeBeastAttackBonus(D20Workspace ws)
	{
		return (uint)Math.Max(0, (int)ws.Level() + BeastStat(ws, "Attack Bonus"));
	}

	// "Hit Points at 1st Level", plus "Hit Points per Level Gained" for each later level, plus
	// the companion's "Hit Points" stat.
	internal unsafe static uint ComputeBeastHitPoints(D20Workspace ws)
	{
		RulesElement* beast = BeastElement(ws);
		int hp = (beast == null) ? 0 : (int)D20Workspace.LeadingNumber(ws.RulesElementField(beast, "Hit Points at 1st Level"))
			+ ((int)ws.Level() - 1) * (int)D20Workspace.LeadingNumber(ws.RulesElementField(beast, "Hit Points per Level Gained"));
		return (uint)Math.Max(0, hp + BeastStat(ws, "Hit Points"));
	}

	internal unsafe static uint ComputeBeastHealingSurges(D20Workspace ws)
	{
		return (uint)Math.Max(0, BeastStat(ws, "Healing Surges"));
	}
}
