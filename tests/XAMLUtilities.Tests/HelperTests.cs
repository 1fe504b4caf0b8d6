/*
 * Exercises the utility helpers: DataSerializer round trips within DataSerializerContext sessions,
 * reading into existing collections and culture-independent number output; OpenReadXml on bad
 * input; the ModelRoots registry; property and chained comparers; list insertion and ForceClone;
 * StateBase.Loading driving WeakEventHelpers.SuspendPurge; and string helpers. The Hero model from
 * ModelTests.cs serves as test data.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.Sorting;
using XAMLUtilities.State;
using XAMLUtilities.WeakReferenceUtilities;
using Xunit;

/// <summary>
/// An empty subclass, so ModelRoots has a type of its own to create and register.
/// </summary>
public class HeroRoot : ModelRoot { }

public class HelperTests
{
    [Fact]
    public void DataSerializerRoundTripsSerializedPropertiesAndNestedObjects()
    {
        var hero = new Hero { Name = "Ann", ID = "h1", Level = 4, Pet = new Hero { Name = "Rex" } };
        var text = new StringBuilder();
        // Serialization and deserialization both run as sessions of this one context.
        var context = new DataSerializerContext(null, null, null, false, SerializationMode.HandleHeader | SerializationMode.HandleBody);
        context.ExecuteSerializationSession(() =>
        {
            // The writer is disposed inside the session so its output is flushed to the builder
            // before reading.
            using (var writer = XmlWriter.Create(text))
                DataSerializer.SerializeObject(writer, hero, "Hero", typeof(Hero));
        });
        Hero copy = null;
        context.ExecuteSerializationSession(() =>
            copy = (Hero)DataSerializer.DeserializeObject(new XPathDocument(new StringReader(text.ToString())).CreateNavigator().OpenForDeserialization(), null, "Hero", typeof(Hero)));
        // Total is not marked Serialize; its 8 is recomputed on load from Level 4 by UpdateTotal
        // (4 × 2).
        Assert.Equal(new object[] { "Ann", "h1", 4, 8, "Rex" }, new object[] { copy.Name, copy.ID, copy.Level, copy.Total, copy.Pet.Name });
        // Pet is an OwnedObject, so the loaded pet takes the loaded hero as its owner.
        Assert.Same(copy, copy.Pet.Owner);
    }

    // Read values replace what an existing list or array held, and numbers are written in the
    // invariant form the reader expects whatever the user's culture.
    [Fact]
    public void DataSerializerReadsOverExistingListsAndWritesNumbersInvariantly()
    {
        var powers = new List<string> { "old" };
        DataSerializer.DeserializeObject(new XPathDocument(new StringReader("<Powers><string>Second Wind</string><string>Melee</string></Powers>")).CreateNavigator().OpenForDeserialization(), powers, "Powers", typeof(List<string>));
        Assert.Equal(new[] { "Second Wind", "Melee" }, powers);
        // The result is read from the return value, since an array cannot be resized in place.
        var tags = DataSerializer.DeserializeObject(new XPathDocument(new StringReader("<Tags><string>a</string><string>b</string></Tags>")).CreateNavigator().OpenForDeserialization(), new[] { "x" }, "Tags", typeof(string[]));
        Assert.Equal(new[] { "a", "b" }, (string[])tags);

        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // German formatting writes 1.5 as "1,5", so the expected "1.5" shows the serializer
        // ignores the thread culture.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var text = new StringBuilder();
            // Fragment conformance allows a bare value with no root element.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                DataSerializer.DefaultPrimitiveSerializer.Serialize(writer, 1.5);
            Assert.Equal("1.5", text.ToString());
        }
        finally
        {
            // The thread culture is put back even if the assertion fails, since later tests run on
            // this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    // A file in neither the text nor the binary form fails once, after one retry in the other form.
    [Fact]
    public void OpenReadXmlFailsOnAStreamInNeitherForm()
    {
        var stream = new MemoryStream(Encoding.UTF8.GetBytes("not xml"));
        // Any exception type is accepted.
        Assert.ThrowsAny<System.Exception>(() => stream.OpenReadXml(true));
    }

    [Fact]
    public void ModelRootsCreateOneRegisteredRootPerType()
    {
        var root = ModelRoots<HeroRoot>.Instance;
        // Instance is the same object the registry returns for the type.
        Assert.Same(root, ModelRoots.GetModelRoot(typeof(HeroRoot)));
        Assert.Contains(root, ModelRoots.GetAllModelRoots());
    }

    [Fact]
    public void PropertyAndChainedComparersSortByEachKeyAndDirection()
    {
        var heroes = new[] { new Hero { Name = "b", Level = 1 }, new Hero { Name = "a", Level = 2 }, new Hero { Name = "a", Level = 1 } };
        var byName = new PropertyComparer { ElementType = typeof(Hero), PropertyName = "Name" };
        var byLevel = new PropertyComparer { ElementType = typeof(Hero), PropertyName = "Level", SortDirection = ListSortDirection.Descending };
        var chained = new ChainedComparer();
        chained.Comparers.Add(byName);
        chained.Comparers.Add(byLevel);
        var sorted = heroes.ToList();
        sorted.Sort((x, y) => chained.Compare(x, y));
        // Name ascending, ties broken by Level descending: ("a",2), ("a",1), ("b",1).
        Assert.Equal(new[] { heroes[1], heroes[2], heroes[0] }, sorted);
    }

    [Fact]
    public void ListHelpersInsertInOrderAndForceCloneCopiesAllButExceptedProperties()
    {
        var list = new List<int> { 1, 3, 5 };
        // The lambda gives the sort key, so 4 lands between 3 and 5.
        list.Insert(4, i => i);
        Assert.Equal(new[] { 1, 3, 4, 5 }, list);

        var hero = new Hero { Name = "Ann", ID = "h1", Level = 2 };
        // The excepted ID stays null; Total 4 is Level 2 × 2, recomputed on the clone.
        var clone = (Hero)hero.ForceClone("ID");
        Assert.NotSame(hero, clone);
        Assert.Equal(new object[] { "Ann", null, 2, 4 }, new object[] { clone.Name, clone.ID, clone.Level, clone.Total });

        // A non-generic list yields a plain object.
        Assert.IsType<object>(new ArrayList().CreateNewObject(null));
    }

    [Fact]
    public void StateLoadingSuspendsTheWeakEventPurge()
    {
        var state = new StateBase();
        state.Loading = true;
        Assert.True(WeakEventHelpers.SuspendPurge);
        state.Loading = false;
        Assert.False(WeakEventHelpers.SuspendPurge);
    }

    [Fact]
    public void StringHelpersFormatWithCommasAndCompareInvariantly()
    {
        Assert.Equal("1,234,567", "1234567".CommaFormat());
        // A string with a decimal point gives "0".
        Assert.Equal("0", "12.5".CommaFormat());
        Assert.True("Ab".EqualsInvariant("aB"));
        Assert.False("a".EqualsInvariant(null));
    }
}
