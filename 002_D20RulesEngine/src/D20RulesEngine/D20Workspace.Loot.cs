using System;
using System.Globalization;

namespace D20RulesEngine
{
    // Loot and money: the record (character->loot) changed by AddLoot, and the tally
    // (character->cloot_tmp) that TallyLoot rebuilds from it and the sheet reads.
    public unsafe partial class D20Workspace
    {
        // Rebuilds the tally from the record; the entries share the record's elements.
        public Boolean TallyLoot()
        {
            Module1.ResetLootState(character);
            CharLoot** tail = &character->cloot_tmp;
            for (CharLoot* rec = character->loot; rec != null; rec = rec->next)
            {
                CharLoot* loot = (CharLoot*)Module1.malloc((uint)sizeof(CharLoot));
                if (loot == null)
                    return false;
                *loot = *rec;
                loot->next = null;
                *tail = loot;
                tail = &loot->next;
            }
            return true;
        }

        /// <summary>
        /// Changes the count and equipped count of an item in the record by the given amounts; a
        /// new item is added at the end. The equipped count stays between 0 and the count, and an
        /// item whose count falls to 0 leaves the record (null is returned then). The tally shows
        /// the change after the next Update or TallyLoot.
        /// </summary>
        public CharLoot* AddLoot(RulesElement* @base, RulesElement* enchant, int count, int equip)
        {
            if (!IsValidLoot(@base, enchant))
                return null;
            CharLoot** link = &character->loot;
            while (*link != null && (Module1.GetCharElementRules((*link)->base_elem) != @base || Module1.GetCharElementRules((*link)->enchant_elem) != enchant))
                link = &(*link)->next;
            CharLoot* loot = *link;
            if (loot == null)
            {
                if (count <= 0)
                    return null;
                loot = (CharLoot*)Module1.malloc((uint)sizeof(CharLoot));
                if (loot == null)
                    return null;
                *loot = default(CharLoot);
                loot->base_elem = NewLootElement(@base);
                loot->enchant_elem = NewLootElement(enchant);
                loot->weight = -1;
                loot->show_power_card = 1;
                *link = loot;
            }
            loot->count += count;
            loot->equip_count = Math.Max(0, Math.Min(loot->count, loot->equip_count + equip));
            Module1.MarkCharacterDirty(character);
            if (loot->count > 0)
                return loot;
            *link = loot->next;
            Module1.FreeCharLoot(loot);
            return null;
        }

        // Both elements of an entry exist, the enchantment's with no rules when there is none
        // (FindLoot reads the rules of both).
        private CharElement* NewLootElement(RulesElement* elem)
        {
            CharElement* chel = (CharElement*)Module1.malloc((uint)sizeof(CharElement));
            if (chel != null)
                *chel = default(CharElement);
            return (chel == null) ? null : Module1.InitCharElement(chel, character, elem, null);
        }

        public CharLoot* AddLoot(CharLootID lootID, int count, int equip)
        {
            return AddLoot(lootID.GetBase(this), lootID.GetEnchant(this), count, equip);
        }

        public CharLoot* AddEquippedLoot(RulesElement* @base, RulesElement* enchant, int count)
        {
            return AddLoot(@base, enchant, count, count);
        }

        public CharLoot* CustomLoot(string custom_name, string url, int count, int equip_count)
        {
            StringTableStr name, link;
            Module1.SetStringTableFromString(&name, custom_name, table);
            Module1.SetStringTableFromString(&link, url, table);
            return CustomLoot(&name, &link, count, equip_count);
        }

        public RulesElement* CharLootEnchant(CharLoot* loot)
        {
            return Module1.GetCharElementRules(loot->enchant_elem);
        }

        // The item's slot: "Item Slot" of the base item, or of the enchantment when the base has none.
        public String CharLootItemSlot(CharLoot* loot)
        {
            string slot = RulesElementField(CharLootBase(loot), "Item Slot");
            return (slot.Length > 0 || CharLootEnchant(loot) == null) ? slot : RulesElementField(CharLootEnchant(loot), "Item Slot");
        }

        // Damage set with SetCharLootDamage, else the base item's "Damage".
        public String CharLootDamage(CharLoot* loot)
        {
            string damage = GetTextString(Module1.GetLootKey(this, loot, "LOOT_DAMAGE_"));
            return (damage.Length > 0) ? damage : RulesElementField(CharLootBase(loot), "Damage");
        }

        // A value equal to the item's own is not stored, so later data changes show through.
        public void SetCharLootDamage(CharLoot* loot, String damage)
        {
            SetTextString(Module1.GetLootKey(this, loot, "LOOT_DAMAGE_"), (damage == RulesElementField(CharLootBase(loot), "Damage")) ? null : damage);
        }

        public void SetCharLootName(CharLoot* loot, String name)
        {
            SetTextString(Module1.GetLootKey(this, loot, "LOOT_NAME_"), (name == CharLootName(CharLootBase(loot), CharLootEnchant(loot))) ? null : name);
        }

        // Custom items keep their note as their description (CharLootNote reads it there).
        public void SetCharLootNote(CharLoot* loot, String note)
        {
            RulesElement* relem = CharLootBase(loot);
            if (relem != null && relem->custom != 0)
                Module1.SetStringTableFromString(&relem->description, note, table);
            else
                SetTextString(Module1.GetLootNoteKey(this, loot), note);
        }

        // The "Weight" field of the base item (of the enchantment when there is no base).
        public double LootWeight(RulesElement* @base, RulesElement* enchant)
        {
            return LeadingNumber(RulesElementField((@base != null) ? @base : enchant, "Weight"));
        }

        internal static double LeadingNumber(string text)
        {
            int n = 0;
            double value;
            while (n < text.Length && (char.IsDigit(text[n]) || text[n] == '.' || (n == 0 && (text[n] == '-' || text[n] == '+'))))
                n++;
            return double.TryParse(text.Substring(0, n), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Sets cost to the price of base plus enchantment: each one's "Gold" field, or its "Market
        /// Price" (as "50 gp"). False, with cost unchanged, when a price can't be read.
        /// </summary>
        public Boolean LootCost(RulesElement* @base, RulesElement* enchant, D20Currency cost)
        {
            D20Currency total = new D20Currency();
            RulesElement*[] parts = { @base, enchant };
            foreach (RulesElement* part in parts)
            {
                if (part == null)
                    continue;
                D20Currency price = new D20Currency();
                string text = RulesElementField(part, "Gold");
                if (!price.FromString((text.Length > 0) ? text : RulesElementField(part, "Market Price")))
                    return false;
                total.Add(price);
            }
            cost.Subtract(cost);
            cost.Add(total);
            return true;
        }

        public Boolean IsValidLoot(RulesElement* @base, RulesElement* enchant)
        {
            return @base != null && Module1.AreLootElementsValid(this, @base, enchant);
        }

        // Every loot element of the database (of the types IsLoot takes). Passing null starts with the first.
        public RulesElement* IterateAllLoot(RulesElement* prev)
        {
            do
                prev = IterateRulesElements(prev, null);
            while (prev != null && !IsLoot(prev));
            return prev;
        }

        // The carried weapons and implements. Passing null starts with the first.
        public CharLoot* IterateWeapons(CharLoot* prev)
        {
            CharLoot* loot = IterateCharLoot(prev);
            while (loot != null && CharLootBase(loot)->type != db->type_weapon && !IsImplement(loot))
                loot = loot->next;
            return loot;
        }

        // How many equipped pieces of the item set the character has.
        public int ItemSetCount(RulesElement* set)
        {
            int count = 0;
            for (CharLoot* loot = character->cloot_tmp; loot != null; loot = loot->next)
            {
                RulesElement* item = (CharLootEnchant(loot) != null) ? CharLootEnchant(loot) : CharLootBase(loot);
                if (loot->equip_count > 0 && item != null && (RulesElementField(item, "_Item_Set_ID") == RulesElementID(set) || RulesElementField(item, "Item Set") == RulesElementName(set)))
                    count++;
            }
            return count;
        }

        public Boolean IsStaff(RulesElement* item)
        {
            return item != null && RulesElementField(item, "Group").IndexOf("Staff", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
