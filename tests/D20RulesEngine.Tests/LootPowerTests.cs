using System.Collections.Generic;
using D20RulesEngine;
using Xunit;

public unsafe class LootPowerTests
{
    // AutoEquip as the new-character wizard runs it: the kit is bought from carried money, and the
    // carried weapon the character is proficient with is equipped in the main hand.
    [Fact]
    public void LootIsAddedEquippedWeighedAndBoughtWithCarriedMoney()
    {
        D20Workspace ws = UpdateTests.Character();
        RulesElement* sword = ws.FindRulesElement("Broadsword", ws.StockTypeWeapon());
        ws.SetPerLevelString("Carried Money", null, "1 pp 2 gp");
        ws.AddLoot(new CharLootID(ws, sword, null), 1, 0);
        Assert.True(ws.Update());

        ws.AutoEquip(true);

        CharLoot* loot = ws.FindLoot(sword, null);
        Assert.Equal(1, ws.CharLootEquip(loot));
        Assert.Equal("Main Hand", ws.CharLootSlot(loot));
        Assert.True(ws.FindLoot(ws.FindRulesElement("Adventurer's Kit", null), null) != null);
        Assert.Equal(4 + 28, ws.StockStatWeight());
        var money = new D20Currency();
        Assert.True(money.FromString(ws.GetPerLevelString("Carried Money", null)));
        money.CashIn();
        Assert.Equal("90 gp", money.ToString());
    }

    // An enchanted broadsword with Driving Strike (Strength vs. AC, 1[W] + Strength modifier) at
    // level 2: +1 half level, +3 ability, +3 proficiency, +1 enhancement; the card reads each
    // bonus by its name.
    [Fact]
    public void PowerWithWeaponGivesAttackAndDamageWithNamedBonuses()
    {
        D20Workspace ws = UpdateTests.Character();
        ws.LevelUp(1);
        RulesElement* sword = ws.FindRulesElement("Broadsword", null);
        RulesElement* keen = ws.FindRulesElement("Keen Edge Weapon +1", null);
        ws.AddLoot(new CharLootID(ws, sword, keen), 1, 1);
        Assert.True(ws.Update());

        D20PowerStats stats = ws.PowerStats(ws.FindLoot(sword, keen), ws.FindRulesElement("Driving Strike", null));

        var bonuses = new Dictionary<string, int>();
        for (uint i = 0; i < stats.AttBonusCount(); i++)
            bonuses[stats.AttBonusName(i)] = stats.AttBonus(i);
        Assert.Equal(new Dictionary<string, int> { { "HALF-LEVEL", 1 }, { "abilmod", 3 }, { "Proficiency", 3 }, { "Enhancement", 1 } }, bonuses);
        Assert.Equal(8, stats.attack);
        Assert.Equal("AC", stats.defense);
        Assert.Equal("1d8+4", stats.damage);
        Assert.Equal("Keen Edge Broadsword +1", ws.CharLootName(ws.FindLoot(sword, keen)));
        // A second Dispose frees nothing again, and the freed lists read as empty.
        stats.Dispose();
        stats.Dispose();
        Assert.Equal(0u, stats.AttBonusCount());
    }

    // The Wayfarer's Trail Companion feature brings a beast companion whose block the sheet shows.
    [Fact]
    public void CompanionStatsComeFromItsTypeAndTheCharacterLevel()
    {
        D20Workspace ws = UpdateTests.Character();
        ws.IterateCharChoices(null, ws.StockTypeClassFeature()).Choose(ws, "Trail Companion");
        Assert.True(ws.Update());
        M_D20Choice companion = ws.IterateCharChoices(null, ws.StockTypeCompanion());
        Assert.Equal("", new BeastBlock(ws, companion.ChosenElement()).Damage); // none chosen yet
        companion.Choose(ws, "Trail Hound");
        Assert.True(ws.Update());

        var block = new BeastBlock(ws, companion.ChosenElement());

        Assert.True(ws.HasBeast());
        Assert.Equal("Strength: 14, Constitution: 12, Dexterity: 14, Intelligence: 4, Wisdom: 12, Charisma: 6", block.AbilityScores);
        Assert.Equal("16", block.HitPoints);
        Assert.Equal("15", block.ArmorClass);
        Assert.Equal("1d8", block.Damage);
    }

    // 005's Familiar makes the familiar's block from the choice before a familiar is chosen; with
    // none chosen the block reads no element.
    [Fact]
    public void FamiliarBlockBeforeAChoiceIsEmpty()
    {
        D20Workspace ws = UpdateTests.Character();
        ws.IterateCharChoices(null, ws.StockTypeClassFeature()).Choose(ws, "Spirit Bond");
        Assert.True(ws.Update());
        var block = new FamiliarBlock(ws, ws.IterateCharChoices(null, ws.TypeByName("Familiar")).ChosenElement());

        Assert.Equal("<Familiar>\n   <Description>  </Description>\n   <Name>  </Name>\n   <Senses>  </Senses>\n" +
            "   <Speed>  </Speed>\n   <ConstantBenefits>  </ConstantBenefits>\n   <ActiveBenefits>  </ActiveBenefits>\n</Familiar>\n", block.ToXML(0));
    }

    // Which basic attack a weapon makes, and which weapon and power pairs are valid.
    [Fact]
    public void DefaultPowerAndValidCombosFollowTheWeaponKind()
    {
        D20Workspace ws = UpdateTests.Character();
        RulesElement* dagger = ws.FindRulesElement("Dagger", null);
        RulesElement* sling = ws.FindRulesElement("Sling", null);
        ws.AddLoot(new CharLootID(ws, dagger, null), 1, 0);
        ws.AddLoot(new CharLootID(ws, sling, null), 1, 0);
        Assert.True(ws.Update());
        CharLoot* d = ws.FindLoot(dagger, null), s = ws.FindLoot(sling, null);
        RulesElement* melee = ws.FindRulesElement("Melee Basic Attack", null);
        RulesElement* ranged = ws.FindRulesElement("Ranged Basic Attack", null);

        Assert.True(ws.IsDualWeapon(d));
        Assert.True(ws.DefaultPower(d) == melee);
        Assert.True(ws.DefaultPower(d, D20Workspace.PREFER_RANGE) == ranged);
        Assert.True(ws.DefaultPower(s, D20Workspace.PREFER_MELEE) == null);
        Assert.False(ws.IsValidPowerCombo(s, melee));
        Assert.True(ws.IsValidPowerCombo(s, ranged));
    }

    // Text form round trip, cashing in to non-negative coins of the same worth, and comparing.
    [Fact]
    public void CurrencyTextCashInAndComparison()
    {
        var money = new D20Currency();
        Assert.True(money.FromString("1 pp 20 gp 5 sp"));
        var copy = new D20Currency();
        Assert.True(copy.FromString(money.ToString()));
        Assert.Equal("1 pp 20 gp 5 sp", copy.ToString());
        Assert.True(money.FromString("12gp, 5sp"));
        Assert.Equal("12 gp 5 sp", money.ToString());
        Assert.False(money.FromString("12 bananas"));
        Assert.Equal("12 gp 5 sp", money.ToString());

        Assert.True(money.FromString("1 pp -20 gp 5 sp"));
        money.CashIn();
        Assert.Equal("80 gp 5 sp", money.ToString());

        var cost = new D20Currency();
        cost.FromString("81 gp");
        Assert.True(money.IsLess(cost));
        Assert.False(cost.IsLess(money));
        Assert.Equal(1, money.CompareTo(null));
    }
}
