using System;
using System.Linq;
using D20RulesEngine;
using RulesEngineCommon;

// The host's part for RulesEngineCommon: a builder state over a D20Workspace opened as the
// program's CharacterSheet opens it, the CharacterBuilderData it owns, and that data's gear page.
// GearPageData and D20Char hold WPF types, so this runs where WPF runs (Windows, .NET Framework 4.8).
public unsafe class Program
{
    class BuilderState : ICharacterBuilderState
    {
        CharacterBuilderData characterData;
        int suspended;

        public BuilderState()
        {
            Workspace = new D20Workspace("D&D4E");
            Workspace.InitDatabase();
            Workspace.Reset();
            Workspace.LevelUp(1);
            Workspace.Update();
            // Kept before its owner is set: taking the owner initialises the gear page, whose
            // paired slots find each other through CharacterData.
            characterData = new CharacterBuilderData();
            characterData.Owner = this;
        }

        public D20Workspace Workspace { get; private set; }
        public CharacterBuilderData CharacterData { get { return characterData; } }
        public ICharacterBuilderState Builder { get { return this; } }
        // Wrappers' updates nest (a wrapper made during an update updates itself on the spot), so
        // each true pairs with a false and changes stay suspended until the outermost update ends.
        public bool SuspendDirty { get { return suspended > 0; } set { suspended += value ? 1 : -1; } }
        public void MakeDirty() { Console.WriteLine("  (character changed)"); }
        public void Update() { Update(false, false); }
        public void Update(bool quickUpdate, bool isNewChar) { Workspace.Update(); characterData.Update(); }
        // The info pane's viewers: only the WPF lists' selection handler (DDIUIHelpers) calls them.
        public void InfoViewer(RulesElement* elem) { throw new NotImplementedException(); }
        public void ConcatViewer(RulesElement* elem) { throw new NotImplementedException(); }
    }

    [STAThread]
    static void Main()
    {
        GearPageData gear = new BuilderState().CharacterData.GearPageData;
        Console.WriteLine("categories: " + string.Join(", ", gear.LootCategories.Select(c => c.Name)));
        foreach (LootCategory category in gear.LootCategories.Where(c => c.Items.Count > 0))
            Console.WriteLine(category.Name + ": " + string.Join(", ", category.Items.Take(3).Select(i => i.DisplayName + " " + i.Price)));

        var purse = new D20Currency();
        purse.FromString("50 gp");
        gear.CarriedMoney = purse;
        Buy(gear, "Weapons", "Broadsword");
        Buy(gear, "Armor", "Leather Armor");
        Equip(gear, "Main Hand", "Broadsword");
        Equip(gear, "Body", "Leather Armor");

        foreach (EquippedLootSlot slot in gear.GetLootSlots().Where(s => s.CurrentEquipment != null))
            Console.WriteLine(slot.Name + ": " + slot.CurrentEquipment.Description);
        Console.WriteLine("money: " + gear.CarriedMoney + " carried, " + gear.BankedMoney + " banked");
        // A blank character has no ability scores yet, so its Strength of 0 carries nothing.
        Console.WriteLine("encumbrance: " + gear.TotalEncumbrance + " lb. at Strength " + gear.Workspace.StockStatSTR() + ": " + gear.Load.Description);
    }

    static void Buy(GearPageData gear, string category, string name)
    {
        gear.SelectedCategory = gear.FindLootCategory(category);
        gear.SelectedLoot = gear.SelectedCategory.Items.First(i => i.Name == name);
        Console.WriteLine("buy " + name + " for " + gear.CostOfSelectedLoot + (gear.CanBuySelectedLoot ? "" : " (not enough money)"));
        gear.BuySelectedLoot();
    }

    static void Equip(GearPageData gear, string slotName, string name)
    {
        EquippedLootSlot slot = gear.FindLootSlot(slotName);
        // A versatile weapon is offered twice in a hand, once "(used two-handed)"; this takes the plain one.
        slot.CurrentEquipment = slot.CandidateItems.First(e => e.Description == name);
        Console.WriteLine("equip " + name + " in " + slotName);
    }
}
