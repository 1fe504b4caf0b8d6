/*
 * Three concrete loot cards that add only a second Update call to PowerCardMagicItem's.
 * UpdatePowerCardItem gives the normal-item layout to exactly the normal weapon and normal item
 * classes, so the magic weapon keeps the magic layout.
 */
using System.Windows;
using System.Windows.Controls;

using D20RulesEngine;

namespace CharTracker
{
    public class PowerCardNormalWeapon : PowerCardMagicItem
    {
        public PowerCardNormalWeapon(CharacterSheetDisplay parent, CharLootID lootId, string type)
            : base(parent, lootId, type)
        {
            Update();
        }
    }

    public class PowerCardNormalItem : PowerCardMagicItem
    {
        public PowerCardNormalItem(CharacterSheetDisplay parent, CharLootID lootId, string type)
            : base(parent, lootId, type)
        {
            Update();
        }
    }

    public class PowerCardMagicWeapon : PowerCardMagicItem
    {
        public PowerCardMagicWeapon(CharacterSheetDisplay parent, CharLootID lootId, string type)
            : base(parent, lootId, type)
        {
            Update();
        }
    }
}
