/*
 * A concrete loot card whose Update fills the item from the workspace through UpdatePowerCardItem.
 * When there is no loot id, it fills a fixed placeholder card instead. The layout XML it produces
 * also carries the loot id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using DataBinding;

using D20RulesEngine;
using RulesEngineCommon;

namespace CharTracker
{
    // a basic magic item (wand of magic missiles, Magic Hand Crossbow +1)
    public class PowerCardMagicItem : PowerCardItem
	{
        /// <summary>
        /// Runs after the base constructor has resolved the loot and InternalId; subclasses that
        /// call Update again run the same override a second time.
        /// </summary>
        public PowerCardMagicItem(CharacterSheetDisplay parent, CharLootID lootId, string type) 
            : base(parent, lootId, type)
		{
            Update();
		}

        /// <summary>
        /// Parses the loot id's XML string and appends it as a child of the base layout element.
        /// _lootId must be non-null here because ToXMLString is called on it directly.
        /// </summary>
        public override XElement GetLayoutXml()
        {
            XElement xe = base.GetLayoutXml();

            string lootXml = _lootId.ToXMLString();
            XElement loot = XElement.Parse(lootXml);
            xe.Add(loot);

            return xe;
        }

        public override void Update()
        {
            // A null loot id selects fixed text for every field, its own InternalId included, in
            // place of workspace data.
            if (_lootId == null)
            {
                InternalId = "Garrolix";
                PowerName = "Garrolix' Instant Cash Card";
                PowerType = "MAGIC CARD";
                BorderColor = "DarkOrange";
                LinerColor = "#ffe3cc";
                Keywords = "Garrolix, Bling, Incantation, Gold, Money";
                Action = "Major";

                ArmorBonus = String.Empty;
                Enhancement = "Gain Unlimited Gold";
                Critical = "+13d20 Gold Damage";
                Properties = "Trigger: You add the ability to print Power Cards.\n";
                PropertiesFontSize = 10;
                PropertiesHeight = 68;
                PowerDetails = "Power (Lifetime): Gain unlimited gold until the end of time. This ability may only be used once, out of combat, as a Major Action. If used, you must retire from the game forever and work for 'the spellcasters' for the rest of your life adding other useful features that cause this effect for others.";
                PowerDetailsFontSize = 10;
                PowerDetailsHeight = 101;
                MagicItemType = "Garrolix' Bling";
                Quantity = 1;
                ItemSlot = "Coinpurse";
                Weight = 0;
                Level = "36";
                Price = "40 hrs";
                Page = "D&DI";
            }
            else
            { 
                UpdatePowerCardItem();
            }
		}
	}
}
