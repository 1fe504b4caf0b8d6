using System.IO;
using D20RulesEngine;
using Xunit;

public unsafe class UpdateTests
{
    // A new level 1 character with legal point-buy scores (Str 16, Con 14, Dex 11, Int 10, Wis 13,
    // Cha 12 unless given), the race and class chosen as the program's choice fields do.
    internal static D20Workspace Character(int[] scores = null, string race = "Stoneborn", string @class = "Wayfarer")
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        Assert.True(ws.Reset());
        ws.LevelUp(1);
        scores = scores ?? new[] { 16, 14, 11, 10, 13, 12 };
        for (uint i = 0; i < 6; i++)
            ws.set_score(i, (uint)scores[i]);
        Assert.True(ws.Update());
        if (race != null)
            ws.IterateCharChoices(null, ws.StockTypeRace()).Choose(ws, race);
        if (@class != null)
            ws.IterateCharChoices(null, ws.StockTypeClass()).Choose(ws, @class);
        Assert.True(ws.Update());
        return ws;
    }

    static void ChooseFeat(D20Workspace ws, string feat)
    {
        ws.IterateNeededChoices((M_D20Choice)null, ws.StockTypeFeat(), false).Choose(ws.FindRulesElement(feat, null));
        Assert.True(ws.Update());
    }

    // Stoneborn (+2 Con, +2 Wis, +1 racial Fortitude, +2 racial Endurance, speed 5) Wayfarer
    // (12 + Con HP, 7 + Con mod surges, +1 class Fortitude and Will, trained in Endurance).
    [Fact]
    public void RaceAndClassGiveTheComputedSheet()
    {
        D20Workspace ws = Character();

        Assert.Equal(16u, ws.score_value(1));
        Assert.Equal(28, ws.GetCharStat("Hit Points"));
        Assert.Equal(10, ws.GetCharStat("Healing Surges"));
        Assert.Equal(10, ws.GetCharStat("AC"));
        Assert.Equal(15, ws.GetCharStat("Fortitude Defense"));
        Assert.Equal(10, ws.GetCharStat("Reflex Defense"));
        Assert.Equal(13, ws.GetCharStat("Will Defense"));
        Assert.Equal(5, ws.GetCharStat("Speed"));
        Assert.Equal(10, ws.GetCharStat("Endurance"));
        Assert.Equal(3, ws.GetCharStat("Athletics"));
        Assert.Equal(12, ws.GetCharStat("Passive Perception"));
        Assert.Equal(1, ws.CharStatBonus("Fortitude Defense", "Class"));
        Assert.Equal(1, ws.CharStatBonus("Fortitude Defense", "racial"));
        Assert.True(ws.legal);
        Assert.False(ws.complete);

        // Training a class skill changes it; the choice's options are the trainings of the class.
        M_D20Choice skill = ws.IterateNeededChoices((M_D20Choice)null, ws.StockTypeSkillTraining(), false);
        skill.Choose(ws, "Athletics Training");
        Assert.True(ws.Update());
        Assert.Equal(8, ws.GetCharStat("Athletics"));
        Assert.True(ws.legal);
    }

    // Without a class the sheet has only what level 1 gives; AutoUpdate makes the choices that
    // have a single legal option (the one race and the one class of the rules data).
    [Fact]
    public void AutoUpdateMakesChoicesWithOneLegalOption()
    {
        D20Workspace ws = Character(race: null, @class: null);
        Assert.Equal(0, ws.GetCharStat("Hit Points"));
        Assert.True(ws.IterateNeededChoices((M_D20Choice)null, ws.StockTypeRace(), false) != null);

        Assert.True(ws.AutoUpdate());

        Assert.Null(ws.IterateNeededChoices((M_D20Choice)null, ws.StockTypeRace(), false));
        Assert.Equal("Wayfarer", ws.RulesElementName(ws.IterateCharChoices(null, ws.StockTypeClass()).ChosenElement()));
        Assert.Equal(28, ws.GetCharStat("Hit Points"));
    }

    // Prerequisites: an ability minimum (Wisdom 13), an element (the Trail Companion feature) and a
    // level (11). A feat whose prerequisite fails is not offered as legal, and taking it anyway
    // makes the character illegal; one whose prerequisite is met (the score, or the feature taken
    // at the same level) keeps it legal.
    [Fact]
    public void PrerequisitesDecideWhichChoicesAreLegal()
    {
        D20Workspace low = Character(new[] { 16, 14, 13, 12, 8, 13 });
        Assert.True(low.legal);
        ChooseFeat(low, "Keen Senses");
        Assert.False(low.legal);
        Assert.False(low.CharElementLegal(low.FindCharElement("Keen Senses", null)));
        D20Workspace wise = Character();
        ChooseFeat(wise, "Keen Senses");
        Assert.True(wise.CharElementLegal(wise.FindCharElement("Keen Senses", null)));

        D20Workspace ws = Character();
        M_D20Choice feat = ws.IterateNeededChoices((M_D20Choice)null, ws.StockTypeFeat(), false);
        uint keen = ws.RulesElementIndex(ws.FindRulesElement("Keen Senses", null));
        uint handler = ws.RulesElementIndex(ws.FindRulesElement("Hound Handler", null));
        uint traveller = ws.RulesElementIndex(ws.FindRulesElement("Seasoned Traveller", null));
        Assert.True(feat.Legal(keen));
        Assert.False(feat.Legal(handler));
        Assert.False(feat.Legal(traveller));

        ws.IterateCharChoices(null, ws.StockTypeClassFeature()).Choose(ws, "Trail Companion");
        Assert.True(ws.Update());
        Assert.True(feat.Legal(handler));
        ChooseFeat(ws, "Hound Handler");
        Assert.True(ws.legal);
        feat.Choose(ws.FindRulesElement("Seasoned Traveller", null));
        Assert.True(ws.Update());
        Assert.False(ws.legal);
    }

    // A replace rule's choice loses the named element, also when the choice was there before the
    // element was taken; what it loses adds nothing.
    [Fact]
    public void AReplaceChoiceTakesAwayTheNamedElement()
    {
        File.WriteAllText(D20Workspace.RulesFilePath("ReplaceRules"), "<D20Rules game-system=\"ReplaceRules\">" +
            "<RulesElement name=\"1\" type=\"Level\"><rules><select type=\"Feat\" name=\"Feat\"/></rules></RulesElement>" +
            "<RulesElement name=\"2\" type=\"Level\"><rules><replace type=\"Feat\" name=\"Alpha\"/></rules></RulesElement>" +
            "<RulesElement name=\"Alpha\" type=\"Feat\"><rules><statadd name=\"Speed\" value=\"3\"/></rules></RulesElement>" +
            "<RulesElement name=\"Delta\" type=\"Feat\"/></D20Rules>");
        var ws = new D20Workspace("ReplaceRules");
        Assert.True(ws.InitDatabase(), ws.Error());
        Assert.True(ws.Reset());
        ws.LevelUp(2);
        M_D20Choice feat = ws.IterateCharChoices(null, ws.StockTypeFeat());
        feat.Choose(ws, "Alpha");
        Assert.True(ws.Update());
        Assert.Equal(3, ws.GetCharStat("Speed"));

        ws.IterateCharChoices(feat, ws.StockTypeFeat()).Choose(ws, "Delta");
        Assert.True(ws.Update());
        Assert.Equal(0, ws.GetCharStat("Speed"));
        Assert.True(ws.FindCharElement("Alpha", null) == null);
    }

    // Typed bonuses of one type do not stack (Keen Senses' feat +2 and Alert Eyes' feat +1 give
    // +2; Perception at level 2 = Wis mod 2 + half level 1 + 2); a conditional add is listed but
    // not summed.
    [Fact]
    public void TypedBonusesTakeTheLargestAndConditionalAddsAreNotSummed()
    {
        D20Workspace ws = Character();
        ChooseFeat(ws, "Keen Senses");
        ws.LevelUp(2);
        Assert.True(ws.Update());
        ChooseFeat(ws, "Alert Eyes");

        Assert.Equal(2 + 1 + 2, ws.GetCharStat("Perception"));
        Assert.Equal(2, ws.CharStatBonus("Perception", "Feat"));
        Assert.Equal(0, ws.GetCharStat("Saving Throws"));
        D20StatAdd* add = ws.IterateStatAdds(null, "Saving Throws");
        while (add != null && ws.StatAddCondition(add) == "")
            add = ws.IterateStatAdds(add, "Saving Throws");
        Assert.True(add != null);
        Assert.Equal("against fear", ws.StatAddCondition(add));
        Assert.Equal(2, ws.StatAddValue(add));
    }
}
