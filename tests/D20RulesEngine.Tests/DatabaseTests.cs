using System.IO;
using D20RulesEngine;
using Xunit;

public unsafe class DatabaseTests
{
    // The program opens the rules that ship beside the engine: every stock type exists, elements
    // are found by internal id or by name, with or without a type, and their fields are read.
    [Fact]
    public void OpensTheShippedRulesDatabase()
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        Assert.False(ws.Failed());
        Assert.Equal("", ws.Error());
        Assert.True(ws.HasRights());
        Assert.True(ws.StockTypeGodFragment() != null);
        Assert.True(ws.TypeByName("Race") == ws.StockTypeRace());

        RulesElement* wayfarer = ws.FindRulesElement("ID_INTERNAL_CLASS_WAYFARER", null);
        Assert.True(wayfarer != null && ws.FindRulesElement("wayfarer", ws.StockTypeClass()) == wayfarer);
        Assert.True(ws.FindRulesElement("Wayfarer", ws.StockTypeRace()) == null);
        Assert.Equal("5", ws.RulesElementField(wayfarer, "hit points per level gained"));
        Assert.Equal("", ws.RulesElementField(wayfarer, "No Such Field"));
        Assert.Equal("Sample Rules", ws.RulesElementSource(wayfarer));

        int skills = 0;
        for (RulesElement* e = null; (e = ws.IterateRulesElements(e, ws.StockTypeSkill())) != null; skills++)
            Assert.Equal((uint)skills, ws.RulesElementIndex(e));
        Assert.Equal(7, skills);
        Assert.Equal(1, ws.RulesElementEncounterUses(ws.FindRulesElement("Twin Cut", null)));
        Assert.Equal(0, ws.RulesElementEncounterUses(ws.FindRulesElement("Driving Strike", null)));
    }

    // A missing rules file, a malformed one and one for another game system leave the workspace
    // failed, with the reason in Error().
    [Theory]
    [InlineData("MissingRules", null, "Cannot read")]
    [InlineData("BrokenRules", "<D20Rules game-system=\"BrokenRules\">\n<RulesElement name=\"X\" type=\"Feat\">\n<rules><bogus/></rules>", "line 3")]
    [InlineData("OtherSystemRules", "<D20Rules game-system=\"D&amp;D4E\"></D20Rules>", "game system")]
    public void ABadRulesFileLeavesTheWorkspaceFailed(string system, string content, string message)
    {
        string path = D20Workspace.RulesFilePath(system);
        if (content != null)
            File.WriteAllText(path, content);
        var ws = new D20Workspace(system);
        Assert.False(ws.InitDatabase());
        Assert.True(ws.Failed());
        Assert.False(ws.HasRights());
        Assert.Contains(message, ws.Error());
        Assert.False(ws.Reset());
    }

    // A prerequisite that names no element stands for the feats whose names start with it.
    [Fact]
    public void APrerequisiteNamePrefixMeansFeatsOnly()
    {
        File.WriteAllText(D20Workspace.RulesFilePath("PrefixPrereqRules"), "<D20Rules game-system=\"PrefixPrereqRules\"><RulesElement name=\"Keen Blade\" type=\"Weapon\"/>" +
            "<RulesElement name=\"Keen Eye\" type=\"Feat\"/><RulesElement name=\"Sharp\" type=\"Feat\"><Prereqs>Keen</Prereqs></RulesElement></D20Rules>");
        var ws = new D20Workspace("PrefixPrereqRules");
        Assert.True(ws.InitDatabase(), ws.Error());
        Prereq* keen = ws.RulesElement_internal_prereqs(ws.FindRulesElement("Sharp", null));
        Assert.True(ws.Prereq_element(keen) == ws.FindRulesElement("Keen Eye", null));
    }

    // Categories name elements by id or by name (unknown words become category elements), and the
    // prerequisite text becomes a tree: an ability minimum, an element, a level.
    [Fact]
    public void CategoriesAndPrerequisitesAreBuiltFromTheirText()
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        RulesElement* strike = ws.FindRulesElement("Driving Strike", ws.StockTypePower());
        Assert.Equal("ID_INTERNAL_CLASS_WAYFARER, At-Will", ws.RulesElementCategory(strike));
        Assert.True(ws.FindRulesElement("At-Will", ws.TypeByName("Category")) != null);
        Assert.True(ws.IsBasicAttack(ws.FindRulesElement("Melee Basic Attack", null)));
        Assert.False(ws.IsBasicAttack(strike));

        Prereq* feature = ws.RulesElement_internal_prereqs(ws.FindRulesElement("Hound Handler", null));
        Assert.True(ws.Prereq_element(feature) == ws.FindRulesElement("ID_FMP_CLASS_FEATURE_1030", null));
        Prereq* level = ws.RulesElement_internal_prereqs(ws.FindRulesElement("Seasoned Traveller", null));
        Assert.Equal(11u, ws.Prereq_levelMin(level));
        Prereq* wisdom = ws.RulesElement_internal_prereqs(ws.FindRulesElement("Keen Senses", null));
        Assert.True(wisdom != null && ws.Prereq_element(wisdom) == null && ws.Prereq_levelMin(wisdom) == 0);
        Assert.True(ws.RulesElement_internal_prereqs(ws.FindRulesElement("Sturdy Frame", null)) == null);
    }
}
