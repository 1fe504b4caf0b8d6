/*
 * Checks that BonusFormat signs every number, zero included, and that the integer parsers return a
 * fallback on text they cannot read.
 */
using DataBinding;
using Xunit;

public class HelperTests
{
    [Fact]
    public void BonusFormatSignsAndParsersFallBackOnBadText()
    {
        Assert.Equal("+0", 0.BonusFormat());
        Assert.Equal("-3", (-3).BonusFormat());
        Assert.Equal(12, "12".TryParseInt());
        Assert.Equal(0, "x".TryParseInt());
        Assert.Equal(-5, " -5 ".TryParseInt32Invariant());
        // Thousands separators are not accepted, so this falls back to 0.
        Assert.Equal(0, "1,000".TryParseInt32Invariant());
        Assert.Equal(7, "x".TryParseInt32Invariant(7));
    }
}
