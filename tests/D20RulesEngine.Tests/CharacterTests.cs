/*
 * Drives a D20Workspace character through its whole life: building a blank level 1 character,
 * levelling, saving to a temp file and loading it back, text and per-level strings, journal notes,
 * user edits, and a light load between Preserve and Restore. Each test builds its own workspace,
 * either blank or from UpdateTests.Character, and calls Update after its changes before reading
 * stats. Files go to fresh temp paths and are deleted once read, so tests never share a file.
 */
using System;
using System.IO;
using System.Linq;
using D20RulesEngine;
using Xunit;

/// <summary>
/// Unsafe because the workspace hands back raw pointers (CharElement*, D20Type*, CharLoot*), which
/// the tests only compare with null or pass back in.
/// </summary>
public unsafe class CharacterTests
{
    /// <summary>
    /// InitDatabase and Reset must both succeed first. After a reset the character has no levels
    /// (the failed-load test sees Level 0), so LevelUp(1) yields a level 1 character.
    /// </summary>
    static D20Workspace Blank()
    {
        var ws = new D20Workspace("D&D4E");
        Assert.True(ws.InitDatabase());
        Assert.True(ws.Reset());
        ws.LevelUp(1);
        return ws;
    }

    /// <summary>
    /// Iteration starts from null, so this is the first element of the type, or null when the
    /// character has none.
    /// </summary>
    static string First(D20Workspace ws, D20Type* type)
    {
        CharElement* e = ws.IterateCharElements(null, type);
        return (e == null) ? null : ws.RulesElementName(e);
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each call yields a new path. The file
    /// is not created, which the failed-load test relies on for an unreadable path.
    /// </summary>
    static string TempFile()
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dnd4e");
    }

    // Reset and LevelUp(1) make a blank level 1 character; levelling up appends levels, each with
    // the rules file's level element.
    [Fact]
    public void NewBlankCharacterLevelsUp()
    {
        D20Workspace ws = Blank();
        Assert.Equal(1u, ws.Level());
        // The "Level" stat is read only after Update has recomputed the sheet.
        Assert.True(ws.Update());
        Assert.Equal(1, ws.GetCharStat("Level"));

        // LevelUp adds levels on top of the existing ones: 1 + 2 gives 3.
        ws.LevelUp(2);
        Assert.True(ws.Update());
        Assert.Equal(3u, ws.Level());
        Assert.Equal(3, ws.GetCharStat("Level"));
        // Half of level 3, rounded down, is 1.
        Assert.Equal(1, ws.StockStatHalfLevel());
        // Levels are numbered from 1, so with three levels GetLevel(4) is null.
        Assert.True(ws.GetLevel(4) == null);
    }

    // What Save writes, Load reads back: levels, choices, scores, loot, text strings, per-level
    // strings, user edits and the grabbag.
    [Fact]
    public void SavedCharacterLoadsBackTheSame()
    {
        D20Workspace ws = UpdateTests.Character();
        ws.LevelUp(1);
        // The markup characters, quotes and literal "&amp;" check that Save escapes them and Load
        // gives back the exact text, not a decoded "&".
        ws.SetTextString("Name", "Brannoc <the \"Steady\"> O'Hara &amp;");
        // A null level sets the whole-character string; the next line sets one on level 2 only.
        ws.SetPerLevelString("Carried Money", null, "12 gp");
        ws.SetPerLevelString("Note", ws.GetLevel(2), "second");
        ws.UserEditStatAdd("Speed", ws.GetLevel(2), 1, "boots");
        ws.AddGrabbagElement(ws.FindRulesElement("Sturdy Frame", null));
        ws.AddLoot(ws.FindRulesElement("Broadsword", null), ws.FindRulesElement("Keen Edge Weapon +1", null), 2, 1);
        ws.CustomLoot("Lucky Coin", null, 1, 0);
        Assert.True(ws.Update());
        // Hit points are taken after Update so the loaded character can be compared with a
        // recomputed value.
        int hp = ws.GetCharStat("Hit Points");
        string file = TempFile();
        Assert.True(ws.Save(file));

        // A fresh workspace needs InitDatabase and Reset before Load; Error() serves as the
        // assertion message if the load fails.
        D20Workspace back = new D20Workspace("D&D4E");
        Assert.True(back.InitDatabase());
        Assert.True(back.Reset());
        Assert.True(back.Load(file), back.Error());
        Assert.True(back.Update());
        File.Delete(file);

        Assert.Equal(2u, back.Level());
        Assert.Equal("Stoneborn", First(back, back.StockTypeRace()));
        Assert.Equal("Wayfarer", First(back, back.StockTypeClass()));
        Assert.Equal(16u, back.score_base(0));
        Assert.Equal("Brannoc <the \"Steady\"> O'Hara &amp;", back.GetTextString("Name"));
        Assert.Equal("12 gp", back.GetPerLevelString("Carried Money"));
        Assert.Equal("second", back.GetPerLevelString("Note", back.GetLevel(2)));
        Assert.Equal(1u, back.UserEditCount(back.GetLevel(2)));
        Assert.Equal("boots", back.GetUserEditComment(back.GetLevel(2), 0));
        Assert.True(back.HasGrabbagElement(back.FindRulesElement("Sturdy Frame", null)));
        CharLoot* loot = back.FindLoot(back.FindRulesElement("Broadsword", null), back.FindRulesElement("Keen Edge Weapon +1", null));
        Assert.True(loot != null);
        Assert.Equal(2, back.CharLootCount(loot));
        Assert.Equal(1, back.CharLootEquip(loot));
        Assert.True(back.FindLoot(back.FindRulesElement("Lucky Coin", null), null) != null);
        // Hit points and Speed are derived, so matching values show the loaded choices, loot and
        // user edit recompute to the same sheet.
        Assert.Equal(hp, back.GetCharStat("Hit Points"));
        Assert.Equal(ws.GetCharStat("Speed"), back.GetCharStat("Speed"));
    }

    // A file that cannot be read, or that names an element the rules do not hold, fails with a
    // message and leaves the workspace reset.
    [Fact]
    public void AFileThatDoesNotMatchTheRulesFailsAndResets()
    {
        D20Workspace ws = UpdateTests.Character();
        // A fresh temp path names no file, so Load fails with a read error.
        Assert.False(ws.Load(TempFile()));
        Assert.Contains("Cannot read", ws.Error());

        string file = TempFile();
        // The internal-id matches no rules element, so the load has to fail while resolving that
        // element.
        File.WriteAllText(file, "<D20Character game-system=\"D&amp;D4E\"><Level number=\"1\">" +
            "<RulesElement name=\"Gnome\" type=\"Race\" internal-id=\"ID_NOT_IN_THE_RULES\" granter-name=\"Race\"/></Level></D20Character>");
        Assert.False(ws.Load(file));
        File.Delete(file);
        Assert.Contains("ID_NOT_IN_THE_RULES", ws.Error());
        // Although ws held a built character before, both failures leave it at Level 0 with no
        // Name.
        Assert.Equal(0u, ws.Level());
        Assert.Equal("", ws.GetTextString("Name"));
    }

    // Text strings: "" when absent, keys ignore case, null deletes, and iteration visits each key
    // once. Per-level strings of the whole character and of a level are kept apart.
    [Fact]
    public void TextStringsAndPerLevelStrings()
    {
        D20Workspace ws = Blank();
        // An absent key reads as "", not null.
        Assert.Equal("", ws.GetTextString("Player"));
        ws.SetTextString("Player", "Ann");
        ws.SetTextString("NOTE_a", "x");
        // Writing "player" replaces the value of "Player", yet iteration still returns the first
        // spelling "Player".
        ws.SetTextString("player", "Bea");
        Assert.Equal("Bea", ws.GetTextString("PLAYER"));
        // Passing null starts the iteration, passing a key gives the one after it, and null comes
        // back after the last key.
        Assert.Equal("Player", ws.IterateTextStrings(null));
        Assert.Equal("NOTE_a", ws.IterateTextStrings("Player"));
        Assert.Null(ws.IterateTextStrings("NOTE_a"));
        // Null deletes the key, so iteration now begins at "NOTE_a".
        ws.SetTextString("Player", null);
        Assert.Equal("", ws.GetTextString("Player"));
        Assert.Equal("NOTE_a", ws.IterateTextStrings(null));

        ws.SetPerLevelString("Stored Money", null, "5 gp");
        // The same key on level 1 is stored apart from the whole-character value set just before.
        ws.SetPerLevelString("Stored Money", ws.GetLevel(1), "7 gp");
        Assert.Equal("5 gp", ws.GetPerLevelString("stored money"));
        Assert.Equal("7 gp", ws.GetPerLevelString("Stored Money", ws.GetLevel(1)));
        // Per-level strings are not visible as text strings.
        Assert.Equal("", ws.GetTextString("Stored Money"));
    }

    // Old image and plain-text notes, once edited or deleted, are written under their own key.
    [Fact]
    public void OldJournalNotesAreEditedAndDeletedInPlace()
    {
        D20Workspace ws = Blank();
        // "NOTE_" keys become journal entries: an "IMAGE:" value an ImageEntry, plain text an
        // AdventureLogEntry.
        ws.SetTextString("NOTE_Map", "IMAGE:map.png");
        ws.SetTextString("NOTE_Day one", "We met.");
        // Update builds journalEntries from the strings; the second call writes the edits back.
        JournalEntry.Update(ws);
        ws.journalEntries.OfType<ImageEntry>().Single().Title = "Old map";
        ws.journalEntries.OfType<AdventureLogEntry>().Single().Notes = "We met again.";
        JournalEntry.Update(ws);
        Assert.Equal(new[] { "Old map", "Day one" }, ws.journalEntries.Select(e => e.Title));
        // The edited image note stays under its key but is rewritten in the "ENTRY:" form.
        Assert.StartsWith("ENTRY:", ws.GetTextString("NOTE_Map"));

        // Deletion takes effect at the next Update, which leaves only the log entry with its
        // edited notes.
        ws.journalEntries[0].DeleteEntry();
        JournalEntry.Update(ws);
        Assert.Equal("We met again.", ((AdventureLogEntry)ws.journalEntries.Single()).Notes);
    }

    // A user edit adds to a stat and makes the sheet a house-ruled one; deleting it takes both back.
    [Fact]
    public void UserEditChangesAStatUntilDeleted()
    {
        D20Workspace ws = UpdateTests.Character();
        int hp = ws.GetCharStat("Hit Points");
        // Captured so the test can check that deleting the edit restores the same legality,
        // whatever it was.
        bool legal = ws.legal;

        // A null level files the edit so that it is found through LatestLevel at index 0.
        ws.UserEditStatAdd("Hit Points", null, 4, "toughness");
        Assert.True(ws.Update());
        Assert.Equal(hp + 4, ws.GetCharStat("Hit Points"));
        Assert.Equal(1u, ws.UserEditCount());
        Assert.Equal("toughness", ws.GetUserEditComment(0));
        string amount = null, stat = null;
        Assert.True(ws.GetStatUserEdit(ws.LatestLevel(), 0, ref amount, ref stat));
        // The amount comes back as text.
        Assert.Equal("4", amount);
        Assert.Equal("Hit Points", stat);
        Assert.False(ws.legal);

        Assert.True(ws.DeleteUserEdit(0));
        Assert.True(ws.Update());
        Assert.Equal(hp, ws.GetCharStat("Hit Points"));
        Assert.Equal(0u, ws.UserEditCount());
        Assert.Equal(legal, ws.legal);
    }

    // The program reads a file's summary with Preserve, LoadLight and Restore: the light load sees
    // the file's text strings, level and elements, and Restore gives back the character as it was.
    [Fact]
    public void LoadLightBetweenPreserveAndRestore()
    {
        D20Workspace other = UpdateTests.Character();
        other.LevelUp(1);
        other.SetTextString("Name", "Brannoc");
        Assert.True(other.Update());
        string file = TempFile();
        Assert.True(other.Save(file));

        D20Workspace ws = Blank();
        ws.SetTextString("Name", "Current");
        Assert.True(ws.Update());
        int hp = ws.GetCharStat("Hit Points");

        CharSave snap = ws.Preserve();
        // LoadLight replaces the workspace content without Update; the snapshot taken just before
        // is the only way back.
        Assert.True(ws.LoadLight(file), ws.Error());
        Assert.Equal("Brannoc", ws.GetTextString("Name"));
        Assert.Equal(2u, ws.Level());
        Assert.Equal("Stoneborn", First(ws, ws.StockTypeRace()));
        Assert.True(ws.HasRulesElement(ws.FindRulesElement("Wayfarer", null)));
        ws.Restore(snap);
        File.Delete(file);

        Assert.Equal("Current", ws.GetTextString("Name"));
        Assert.Equal(1u, ws.Level());
        Assert.False(ws.HasRulesElement(ws.FindRulesElement("Wayfarer", null)));
        // Update is needed after Restore before stats match the saved hit points again.
        Assert.True(ws.Update());
        Assert.Equal(hp, ws.GetCharStat("Hit Points"));
    }
}
