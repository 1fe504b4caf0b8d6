/*
 * xUnit tests for AlviVik.Magicka, each building its own inputs. Value models are checked through
 * their change events and the boolean combinators built on them, and translators and a property
 * binding are checked in both directions. The XML serializer is checked in memory and through a
 * file. The string converters are checked for MDX types under two cultures, after
 * Converters.Startup. The vector, rectangle and image helpers are checked against worked numbers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AlviVik.Magicka;
using Xunit;

public class MagickaTests
{
    /// <summary>
    /// View raises NameChanged with the old and new value from its setter, with no check for an
    /// equal value; the binding test relies on this event to carry view edits back into the model.
    /// </summary>
    public class View : IPropertiedAdaptable
    {
        string name;
        public event ValueChangedEvent<string> NameChanged;
        public string Name
        {
            get { return name; }
            set { var old = name; name = value; if (NameChanged != null) NameChanged(old, value); }
        }
    }

    public class Sheet
    {
        public string Name;
        public int Level;
    }

    [Fact]
    public void ValueModelsAndBooleanCombinatorsNotify()
    {
        var a = new ValueModel<bool>(false);
        var b = new ValueModel<bool>(true);
        var not = new BooleanNotValueModel(a);
        var and = new BooleanAndValueModel(a, b);
        var or = new BooleanOrValueModel(a, new ValueModel<bool>(false));
        var events = new List<string>();
        a.ValueChanged += (o, n) => events.Add("a" + n);
        not.ValueChanged += (o, n) => events.Add("not" + n);
        and.ValueChanged += (o, n) => events.Add("and" + n);
        or.ValueChanged += (o, n) => events.Add("or" + n);

        a.Value = true;
        // The asserted order puts the events of the three derived models before the handler on a,
        // which was attached after those models were built.
        Assert.Equal(new[] { "notFalse", "andTrue", "orTrue", "aTrue" }, events);
        Assert.True(and.Value);
        Assert.True(or.Value);

        // Writing true into the negation writes false back into a, which in turn brings the and
        // model to false.
        not.Value = true;
        Assert.False(a.Value);
        Assert.False(and.Value);
    }

    [Fact]
    public void TranslatorsConvertBothWays()
    {
        var model = new ValueModel<int>(5);
        var text = new StringToIntTranslator { Model = model };
        string seen = null;
        text.ValueChanged += (o, n) => seen = n;

        // The translator shows the model's 5 as text at once; the text "7" is parsed into the
        // model, and a model change to 9 reaches the translator's listeners as "9".
        Assert.Equal("5", text.Value);
        text.Value = "7";
        Assert.Equal(7, model.Value);
        model.Value = 9;
        Assert.Equal("9", seen);

        // The static translator knows only the pair "one" and 1: writing "one" sets the model to
        // 1, and reading maps 1 back to "one".
        var words = new StaticValueTranslator<string, int>(new KeyValuePair<string, int>("one", 1)) { Model = model };
        words.Value = "one";
        Assert.Equal(1, model.Value);
        Assert.Equal("one", words.Value);
    }

    [Fact]
    public void PropertyAdapterFollowsChangedEvent()
    {
        var model = new ValueModel<string>("a");
        var view = new View();
        // Binding copies the model's "a" into the view right away, and from then on changes flow
        // both ways.
        ValueModelHelpers.BindModelToViewByProperty(model, view, "Name");
        Assert.Equal("a", view.Name);

        model.Value = "b";
        Assert.Equal("b", view.Name);
        view.Name = "c";
        Assert.Equal("c", model.Value);
    }

    [Fact]
    public void SerializerRoundTripsThroughXml()
    {
        var xml = Serializer<Sheet>.GetXml(new Sheet { Name = "Ann", Level = 3 });
        var back = Serializer<Sheet>.GetFromXml(xml);
        Assert.Equal("Ann", back.Name);
        Assert.Equal(3, back.Level);

        // After the file is deleted, the test expects LoadXml to return an object whose Name is
        // null rather than to throw.
        var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Serializer<Sheet>.SaveXml(file, back);
        Assert.Equal(3, Serializer<Sheet>.LoadXml(file).Level);
        File.Delete(file);
        Assert.Null(Serializer<Sheet>.LoadXml(file).Name);
    }

    [Fact]
    public void ConvertersParseVectorsAndColours()
    {
        Converters.Startup();
        var v3 = Converters.ConvertFromString<MDX.Vector3>("1, 2.5, 3");
        Assert.Equal(new[] { 1f, 2.5f, 3f }, new[] { v3.X, v3.Y, v3.Z });
        // A string with one number fills X and leaves Y at 0.
        var v2 = Converters.ConvertFromString<MDX.Vector2>("4");
        Assert.Equal(new[] { 4f, 0f }, new[] { v2.X, v2.Y });
        Assert.Equal(MDX.Color.Transparent, Converters.ConvertFromString<MDX.Color>("Transparent"));
        // "#102030" carries no alpha part, and the colour it gives is expected to have A = 255.
        Assert.Equal(new MDX.Color(0x10, 0x20, 0x30, 255), Converters.ConvertFromString<MDX.Color>("#102030"));

        // The text is invariant whatever the user's culture: "2.5" is not read as 25.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // de-DE writes a comma as its decimal separator; the finally block puts the thread's
        // culture back so later tests run under the one they started with.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.Equal(2.5f, Converters.ConvertFromString<MDX.Vector3>("1, 2.5, 3").Y);
            Assert.Equal(2.5f, Converters.ConvertFromString<MDX.Vector2>("4, 2.5").Y);
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void VectorAndRectangleMath()
    {
        // From angle 0, the next cardinal orientation counterclockwise is pi/2 and clockwise is
        // 3pi/2 (4.712389); -3 is expected to snap to pi.
        Assert.Equal(VectorMathBase.PiDiv2, VectorMathBase.NextCardinalOrientationInDirection(0f, Rotation.CounterClockwise));
        Assert.Equal(4.712389f, VectorMathBase.NextCardinalOrientationInDirection(0f, Rotation.Clockwise));
        Assert.Equal(VectorMathBase.Pi, VectorMathBase.NearestCardinalOrientation(-3f));

        var rect = new MDX.Rectangle { X = 0, Y = 0, Width = 10, Height = 5 };
        // The far corner (10, 5) counts as inside, so both far edges are inclusive and Z plays no
        // part; (3, 6) lies past the height of 5.
        var inside = new MDX.Vector3 { X = 10, Y = 5, Z = 99 };
        var outside = new MDX.Vector3 { X = 3, Y = 6 };
        Assert.True(VectorMathBase.RectangleContains(ref rect, ref inside));
        Assert.False(VectorMathBase.RectangleContains(ref rect, ref outside));
        Assert.False(VectorMathBase.RectangleContains(new MDX.Point(), new MDX.Point { X = 2, Y = 2 }, new MDX.Point { X = 1, Y = 3 }));
    }

    [Fact]
    public void ImageHelpersClampKeepingRatio()
    {
        // A blank 200 by 100 bitmap encoded as PNG gives a width over height ratio of 200 / 100 =
        // 2.
        var png = GraphicsUtils.BmpToBytes_MemStream(new Bitmap(200, 100), ImageFormat.Png);
        Assert.Equal(2f, GraphicsUtils.GetWidthOverHeightRatio(png));

        // Clamping to 50 keeps the 2:1 ratio, which gives 50 by 25; the test expects the bytes to
        // decode as PNG even though Jpeg is passed.
        var clamped = GraphicsUtils.GetBytesForImageClamped(png, 50, ImageFormat.Jpeg);
        using (var image = new Bitmap(new MemoryStream(clamped)))
        {
            Assert.Equal(new Size(50, 25), image.Size);
            Assert.Equal(ImageFormat.Png, image.RawFormat);
        }
    }
}
