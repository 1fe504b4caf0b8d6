/*
 * Builds the concrete card control for a power, a loot item, a special card name or a blank card
 * type. The power paths read the element's Power Type; for anything other than Utility they use
 * Power Usage instead. They then send Utility to PowerCardUtility and every other value to
 * PowerCardBasic. Loot becomes a PowerCardMagicItem only when it is present and is either
 * enchanted or has a magic-item base. Methods that find nothing to build return null, so callers
 * must check the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using D20RulesEngine;

namespace CharTracker
{
    public static class PowerCardFactory
    {
        /// <summary>
        /// Order matters: GenerateBlankCard picks Utility and Magic Item by indexes 3 and 4.
        /// </summary>
        public static List<string> PowerTypes = new List<string>
        {
            "At-Will",
            "Encounter",
            "Daily",
            "Utility",
            "Magic Item"
        };

        public static List<string> PowerTypesBasic = new List<string>
        {
            "At-Will",
            "Encounter",
            "Daily"
        };

        public unsafe static PowerCard GenerateFromXElement(CharacterSheetDisplay parent, XElement xel)
        {
            PowerCard card = null;

            // Only the "PowerCardBasic" class is recognised, producing an empty basic card; any
            // other value gives null. The element must carry a Class attribute, because its Value
            // is read directly.
            if ("PowerCardBasic" == xel.Attribute("Class").Value)
            {
                card = new PowerCardBasic(parent, null, "", false);
            }

            return card;
        }

        public unsafe static PowerCard GenerateFromCharElementPower(CharacterSheetDisplay parent, CharElement* power, bool noBasicAttacks)
        {
            RulesElement* elem = parent.Workspace.CharToRulesElement(power);
            return GenerateFromRulesElementPower(parent, elem, noBasicAttacks);
        }

        public unsafe static PowerCard GenerateFromRulesElementPower(CharacterSheetDisplay parent, RulesElement* power, bool noBasicAttacks)
        {
            if (null == power)
            {
                return null;
            }

            string powerType = parent.Workspace.RulesElementField(power, "Power Type");
            string powerName = parent.Workspace.RulesElementName( power );

            if (noBasicAttacks)
            {
                // Case-sensitive substring test, so any power whose name contains "Basic Attack"
                // is skipped.
                if (powerName.IndexOf("Basic Attack") > -1)
                    return null;
            }

            if ("Utility" != powerType)
            {
                powerType = parent.Workspace.RulesElementField(power, "Power Usage");
            }

            // Folds the special encounter usage into plain Encounter, and an empty result is
            // treated as Utility. Power Type "Attack" with Power Usage "Daily" produces a
            // PowerCardBasic of type "Daily".
            if ("Encounter (Special)" == powerType)
            {
                powerType = "Encounter";
            }
            if (String.Empty == powerType)
            {
                powerType = "Utility";
            }

            if (powerType != "Utility")
            {
                return new PowerCardBasic(parent, power, powerType, false);
            }
            return new PowerCardUtility(parent, power, powerType, false);
        }

        public unsafe static PowerCard GenerateFromAlternateRulesElement(CharacterSheetDisplay parent, RulesElement* power)
        {
            // Same type resolution as GenerateFromRulesElementPower, but without the null check,
            // the basic-attack filter or the empty-to-Utility fallback, and with true as the final
            // constructor flag.
            string powerType = parent.Workspace.RulesElementField(power, "Power Type");

            if ("Utility" != powerType)
            {
                powerType = parent.Workspace.RulesElementField(power, "Power Usage");
            }

            if ("Encounter (Special)" == powerType)
            {
                powerType = "Encounter";
            }

            if (powerType != "Utility")
            {
                return new PowerCardBasic(parent, power, powerType, true);
            }
            return new PowerCardUtility(parent, power, powerType, true);
        }

        public unsafe static PowerCard GenerateFromCharLoot(CharacterSheetDisplay parent, CharLoot* loot)
        {
            D20Workspace ws = parent.Workspace;

            // Loot with a count below one gets no card.
            if (ws.CharLootCount(loot) < 1)
                return null;

            string lootName = ws.CharLootName(loot);
            RulesElement* baseItem = ws.CharLootBase(loot);
            RulesElement* enchantment = ws.CharLootEnchant(loot);

            // Unenchanted loot qualifies only if its base element has the stock magic-item type;
            // enchanted loot always qualifies.
            if (null == enchantment)
                if (ws.RulesElement_type(baseItem) != ws.StockTypeMagicItem())
                {
                    return null;
                }
            return new PowerCardMagicItem(parent, baseItem, enchantment, lootName, "Magic Item");
        }

        public static PowerCard GenerateFromPowerName(CharacterSheetDisplay parent, string powName)
        {
            return null;
        }

        public static PowerCard GenerateFromItemName(CharacterSheetDisplay parent, string itemName)
        {
            return null;
        }

        public unsafe static PowerCard GenerateSpecialCard(CharacterSheetDisplay parent, string cardName)
        {
            if ("CharSummaryCard" == cardName)
            {
                return new CharSummaryCard(parent);
            }
            if ("ActionPointCard" == cardName)
            {
                return new ActionPointCard(parent);
            }
            if ("SecondWindCard" == cardName)
            {
                return new SecondWindCard(parent);
            }
            // "Aloecius" yields a magic-item card with no rules elements, no name and the type
            // string "Magic item".
            if ("Aloecius" == cardName)
            {
                return new PowerCardMagicItem(parent, null, null, null, "Magic item");
            }

            return null;
        }

        public unsafe static PowerCard GenerateBlankCard(CharacterSheetDisplay parent, string cardType)
        {
            // Blank cards carry a null rules element; any type not matched below returns null.
            if (PowerTypesBasic.Contains(cardType))
            {
                return new PowerCardBasic(parent, null, cardType, false);
            }

            if( PowerTypes[3] == cardType )
            {
                return new PowerCardUtility(parent, null, cardType, false);
            }
            if( PowerTypes[4] == cardType )
            {
                return new PowerCardMagicItem(parent, null, null, string.Empty, cardType);
            }

            return null;
        }
    }
}
