using D20RulesEngine;
using Xunit;

public unsafe class StringTableTests
{
    // Names are interned in the string table: case is folded, U+2019 equals ', and a prefix of a
    // name is a different string.
    [Fact]
    public void NamesMatchIgnoringCaseAndApostropheFormButNotByPrefix()
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        RulesElement* kit = ws.FindRulesElement("Adventurer's Kit", null);
        Assert.True(kit != null);
        Assert.True(ws.FindRulesElement("ADVENTURER\u2019S KIT", null) == kit);
        Assert.True(ws.FindRulesElement("Adventurer's", null) == null);
    }
}
