using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

using D20RulesEngine;

namespace CharTracker
{
	/// <summary>
	/// This class is responsible for generating PowerCard objects of various types
	/// </summary>
	public static class PowerCardFactory
	{
		/// <summary>
		/// Creates the appropriate type of power card object based on the information in the passed in XElement
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="xe"></param>
		/// <returns></returns>
		public static PowerCard GenerateFromXElement(CharacterSheetDisplay parent, XElement xe)
		{
			PowerCard rc = null;
			// Each card kind needs its child element: RuleID for the power cards, CharLootID for
			// the loot cards. A missing child throws.
			switch (xe.Name.ToString())
			{
				case "PowerCardBasic":
				case "PowerCardUtility":
					rc = GenerateFromRulesElementID(parent, xe.Element("RuleID").Value.ToString());
					break;
				case "PowerCardNormalItem":
				case "PowerCardNormalWeapon":
				case "PowerCardMagicItem":
				case "PowerCardMagicWeapon":
					{
						XElement xe2 = xe.Element("CharLootID");
						CharLootID cli = CharLootID.FromXML(xe2.CreateReader());
						rc = GenerateFromCharLootId(parent, cli);
					}
					break;
				default:
					// Any other element name goes to the special cards. An unknown name returns
					// null, and no layout is applied.
					rc = GenerateSpecialCard(parent, xe.Name.ToString());
					break;
			}

			if (null != rc)
				rc.SetLayoutXml(xe);

			return rc;
		}

		/// <summary>
		/// Generates a power card from the parent using the id - declared here so that the card generator
		/// can find it by power name - which is unique
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="ruleID">rule id (power name) to build the power card from </param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromRulesElementID(CharacterSheetDisplay parent, string ruleID)
		{
		    D20RulesEngine.RulesElement* re = parent.Workspace.FindRulesElement(ruleID, null);
			return GenerateFromRulesElementPower(parent, re);
		}

		/// <summary>
		/// Generates a power card from the passed in character element which should declare the power
		/// being cast by the character
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="power">char element containing the power information</param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromCharElementPower(CharacterSheetDisplay parent, D20RulesEngine.CharElement* power)
		{
            D20RulesEngine.RulesElement* re = parent.Workspace.CharToRulesElement(power);
			return GenerateFromRulesElementPower(parent, re);
		}

		/// <summary>
		/// Generates a power card for the given power element - which should be a rule that declares the
		/// power, such as Fire Sword.  Final parameter defaults the power to normal.
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="power">the char element containing the power being cast by the character</param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromRulesElementPower(CharacterSheetDisplay parent, D20RulesEngine.RulesElement* power)
		{
			// A zero pointer means no rules element was found.
			if (0 == (uint)power)
				return null;
			
			// A Power Type of "Utility" makes a utility card. Otherwise Power Usage decides: Type
			// "Attack" with Usage "Daily" gives a basic "Daily" card, and an empty Usage falls
			// back to a utility card.
			string kind_of_power = parent.Workspace.RulesElementField(power, "Power Type");
			string powerName = parent.Workspace.RulesElementName(power);
			if (kind_of_power != "Utility")
				kind_of_power = parent.Workspace.RulesElementField(power, "Power Usage");
			if (kind_of_power == "Encounter (Special)")
				kind_of_power = "Encounter";
			if (String.Empty == kind_of_power)
				kind_of_power = "Utility";
			if (kind_of_power != "Utility")
				return new PowerCardBasic(parent, power, kind_of_power, false);
			return new PowerCardUtility(parent, power, kind_of_power, false);
		}

		/// <summary>
		/// Generates a power card for a special rule - such as a PowerCardBasic of Daily Frenzy using "Second Wind" instead of "Final Word"
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="power"></param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromAlternateRulesElement(CharacterSheetDisplay parent, D20RulesEngine.RulesElement* power)
		{
			// Same mapping as GenerateFromRulesElementPower but without the null check or the
			// empty-usage fallback. An empty usage here gives a PowerCardBasic with an empty kind.
			string kind_of_power = parent.Workspace.RulesElementField(power, "Power Type");
			// we actually check this one twice - once for Utility and once for At Will, Daily, Etc.
			if (kind_of_power != "Utility")
				kind_of_power = parent.Workspace.RulesElementField(power, "Power Usage");
			if (kind_of_power == "Encounter (Special)")
				kind_of_power = "Encounter";
			if (kind_of_power != "Utility")
				return new PowerCardBasic(parent, power, kind_of_power, true);
			return new PowerCardUtility(parent, power, kind_of_power, true);
		}

		/// <summary>
		/// Generates a card representing a weapon or item (magic or otherwise)
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="lootId">the char element containing the information for the weapon/item</param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromCharLootId(CharacterSheetDisplay parent, CharLootID lootId)
		{
			if (null == lootId)
				return null;
			CharLoot* clvPtr = parent.Workspace.FindLoot(lootId);
			return GenerateFromCharLoot(parent, clvPtr);
		}

		/// <summary>
		/// Generates a card representing a weapon or item (magic or otherwise)
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="loot">the char element containing the information for the weapon/item</param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateFromCharLoot(CharacterSheetDisplay parent, CharLoot* loot)
		{
			if (0 == (uint)loot)
				return null;

			D20RulesEngine.D20Workspace ws = parent.Workspace;

			// Loot with zero quantity gets no card.
			if (ws.CharLootCount(loot) < 1)
				return null;

			D20RulesEngine.CharLootID lootId = new CharLootID(ws, loot);
			RulesElement* basePtr = ws.CharLootBase(loot);
			RulesElement* enchPtr = ws.CharLootEnchant(loot);

            // Magic only when enchanted or when the base is a magic item. The base type then picks
            // weapon or item: an enchanted weapon gives Magic Weapon, and an unenchanted plain
            // base gives Item.
            if (0 == (uint)enchPtr && ws.RulesElement_type(basePtr) != ws.StockTypeMagicItem())
            {
                if (ws.RulesElement_type(basePtr) != ws.StockTypeWeapon())
                    return new PowerCardNormalItem(parent, lootId, "Item");
                else
                    return new PowerCardNormalWeapon(parent, lootId, "Weapon");
            }
            else
            {
                if (ws.RulesElement_type(basePtr) != ws.StockTypeWeapon())
                    return new PowerCardMagicItem(parent, lootId, "Magic Item");
                else
                    return new PowerCardMagicWeapon(parent, lootId, "Magic Weapon");
            }
		}

		/// <summary>
		/// Not currently used, but will likely be needed to customize power cards for special
		/// situations
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="powName"></param>
		/// <returns></returns>
		public static PowerCard GenerateFromPowerName(CharacterSheetDisplay parent, string powName)
		{
			// Always returns null.
			return null;
		}

		/// <summary>
		/// Generates a card from an item name such as "Carnage Dagger"
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="itemName"></param>
		/// <returns></returns>
		public static PowerCard GenerateFromItemName(CharacterSheetDisplay parent, string itemName)
		{
			// Always returns null.
			return null;
		}

		/// <summary>
		/// Creates a special card with a unique name.  Checks the name against know
		/// uniques to determine which special card to make
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="cardName"></param>
		/// <returns></returns>
		public static PowerCard GenerateSpecialCard(CharacterSheetDisplay parent, string cardName)
		{
			if ("CharSummaryCard" == cardName)
				return new CharSummaryCard(parent);
			if ("ActionPointCard" == cardName)
				return new ActionPointCard(parent);
			if ("SecondWindCard" == cardName)
				return new SecondWindCard(parent);
            // "Aloecius" builds a magic item card with no loot ID.
            if ("Aloecius" == cardName)
            {
                return new PowerCardMagicItem(parent, null, "Magic Item");
            }
            return null;
		}

		/// <summary>
		/// Creates a card that has no information within it yet, but is designed for the user to
		/// choose which PowerCard to create inside.  cardType passed in indicates the type of
		/// panel to make - such as a basic or utility for example.  Passing in an empty string
		/// or invalid type will return a null pointer.
		/// </summary>
		/// <param name="parent">the CharacterSheetDisplay that will own this panel</param>
		/// <param name="cardType"></param>
		/// <returns></returns>
		public static unsafe PowerCard GenerateBlankCard(CharacterSheetDisplay parent, string cardType)
		{
			// These branches index into PowerTypes by position, so reordering that list changes
			// which card type each name yields.
			if (PowerTypesBasic.Contains(cardType))
				return new PowerCardBasic(parent, null, cardType, false);
			else if (PowerTypes[3] == cardType) //Utility
                return new PowerCardUtility(parent, null, cardType, false);
			else if (PowerTypes[7] == cardType) //magic items
                return new PowerCardMagicItem(parent, null, cardType);
            return null;
		}

		// Order of list is important - the PowerCard constructors use this order to build
		// panels into the system - the first 3 are special and correspond to the 3 panels
		// needed for basic powers: At Will, Encounter, Daily.  Do not mess them up.  4-7
		// are items and do not have an analogous configuration
		public static List<string> PowerTypes = new List<string>() { "At-Will", "Encounter", "Daily", "Utility", "Weapon", "Item","Magic Weapon","Magic Item" };
		/// <summary>
		/// Must hold the same three entries as the start of PowerTypes, in the same order.
		/// </summary>
		public static List<string> PowerTypesBasic = new List<string>() { "At-Will", "Encounter", "Daily" };
	}
}
