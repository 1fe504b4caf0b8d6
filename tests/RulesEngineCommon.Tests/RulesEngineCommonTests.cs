using System;
using DataBinding;
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

// The program's own wrappers (D20Char, GearPageData) hold WPF-typed fields and do not load under
// Mono, so the storage attributes are driven through a small wrapper of the same shape.
public unsafe class RulesEngineCommonTests
{
    // The host side of ICharacterBuilderState, as the program hands it to 005's wrappers.
    class Host : ICharacterBuilderState
    {
        public int Dirty, Updates;
        public D20Workspace Workspace { get; set; }
        public ICharacterBuilderState Builder { get { return this; } }
        public bool SuspendDirty { get; set; }
        public void MakeDirty() { Dirty++; }
        public void Update() { Update(false, false); }
        public void Update(bool quickUpdate, bool isNewChar) { Updates++; Workspace.Update(); }
        public CharacterBuilderData CharacterData { get { return null; } }
        public void InfoViewer(RulesElement* elem) { }
        public void ConcatViewer(RulesElement* elem) { }
    }

    class Sheet : RulesEnginePropertyWrapperBase
    {
        string player, race, cls;
        D20Currency money;

        [TextStringPropertyStorage(Name = "Player")]
        public string Player { get { return player; } set { UpdatePropertyValue("Player", ref player, value); } }

        [InvalidateOnPropertyChange]
        [PerLevelStringPropertyStorage(Name = "Carried Money")]
        public D20Currency Money { get { return money; } set { UpdatePropertyValue("Money", ref money, value); } }

        [ChoiceStringPropertyStorage(RequiresUpdate = true)]
        public string Race { get { return race; } set { UpdatePropertyValue("Race", ref race, value); } }

        [TypeStringPropertyStorage]
        public string Class { get { return cls; } set { UpdatePropertyValue("Class", ref cls, value); } }

        protected override void UpdateInternal()
        {
            Player = Workspace.GetTextString("Player");
            Race = Workspace.GetFirstOfStockType(Workspace.StockTypeRace());
        }
    }

    // A level 1 Wayfarer, made as in the engine's own tests.
    static D20Workspace Wayfarer(bool withRace = true)
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        Assert.True(ws.Reset());
        ws.LevelUp(1);
        int[] scores = { 16, 14, 11, 10, 13, 12 };
        for (uint i = 0; i < 6; i++)
            ws.set_score(i, (uint)scores[i]);
        Assert.True(ws.Update());
        if (withRace)
            ws.IterateCharChoices(null, ws.StockTypeRace()).Choose(ws, "Stoneborn");
        ws.IterateCharChoices(null, ws.StockTypeClass()).Choose(ws, "Wayfarer");
        Assert.True(ws.Update());
        return ws;
    }

    // The sheet's saving throw and resistance lines, and a stored yes/no setting.
    [Fact]
    public void SheetStrings()
    {
        D20Workspace ws = Wayfarer();
        ws.IterateCharChoices(null, ws.TypeByName("Feat")).Choose(ws, "Alert Eyes");
        ws.UserEditStatAdd("resist:fire", null, 5, "ring");
        Assert.True(ws.Update());

        Assert.Equal("Stoneborn", ws.GetFirstOfStockType(ws.StockTypeRace()));
        Assert.Equal("+2 bonus against fear", ws.BuildSavingThrowString());
        Assert.Equal("Resist 5 Fire", ws.BuildResistancesString());
        Assert.Equal(", Vulnerable 3 Cold", BasicUtils.FormatResistString(-3, "resist:cold", true));
        Assert.False(ws.GetWorkspaceStringAsBool("Show Powers"));
        Assert.Equal("false", ws.GetTextString("Show Powers"));
    }

    // A wrapper's edits reach the engine: text strings, per-level money and choices, each marking
    // the builder dirty or (RequiresUpdate) updating it; reading values back in Update does not.
    [Fact]
    public void StorageAttributesWriteThroughAWrapper()
    {
        var host = new Host { Workspace = Wayfarer(false) };
        var sheet = new Sheet { Owner = host };
        sheet.Class = "Wayfarer";
        Assert.Equal(0, host.Dirty + host.Updates);

        sheet.Player = "Ann";
        Assert.Equal("Ann", host.Workspace.GetTextString("Player"));
        var gold = new D20Currency();
        Assert.True(gold.FromString("12 gp"));
        sheet.Money = gold;
        Assert.Equal(gold.ToString(), host.Workspace.GetPerLevelString("Carried Money"));
        Assert.Equal(2, host.Dirty);

        sheet.Race = "stoneborn";
        Assert.Equal(1, host.Updates);
        Assert.Equal("Stoneborn", host.Workspace.GetFirstOfStockType(host.Workspace.StockTypeRace()));
        sheet.Race = "Gnome";
        Assert.True(host.Workspace.Update());
        Assert.Equal("Gnome", host.Workspace.GetFirstOfStockType(host.Workspace.StockTypeRace()));
        sheet.Race = "";
        Assert.True(host.Workspace.Update());
        Assert.Null(host.Workspace.GetFirstOfStockType(host.Workspace.StockTypeRace()));

        host.Workspace.SetTextString("Player", "Bea");
        sheet.Update();
        Assert.Equal("Bea", sheet.Player);
        Assert.Equal(2, host.Dirty);
        Assert.Equal(3, host.Updates);
    }

    // A familiar lists the types it may take; choosing one points its stat block at it and tells
    // the owner.
    [Fact]
    public void FamiliarTakesTheChosenType()
    {
        D20Workspace ws = Wayfarer();
        ws.IterateCharChoices(null, ws.StockTypeClassFeature()).Choose(ws, "Spirit Bond");
        Assert.True(ws.Update());
        int lore = ws.GetCharStat("Lore");
        M_D20Choice choice = ws.IterateCharChoices(null, ws.TypeByName("Familiar"));
        int pinged = 0;
        var familiar = new Familiar(ws, choice, () => pinged++);
        Assert.Equal(new[] { "Ember Sprite" }, familiar.CompanionTypes);
        Assert.Equal("", familiar.SelectedType);

        familiar.SelectedType = "Ember Sprite";
        Assert.Equal(1, pinged);
        Assert.Equal("Ember Sprite", familiar.SelectedType);
        Assert.Equal("6, fly 6", familiar.StatBlock.Speed);
        Assert.Equal("Darkvision", familiar.StatBlock.Senses);
        Assert.True(ws.Update());
        Assert.Equal(lore + 1, ws.GetCharStat("Lore"));
    }
}
