/*
 * Defines Hero, the model both test classes use, whose setters go through UpdatePropertyValue and
 * whose attributes declare dependencies, change methods, recomputation, serialization and
 * ownership. The tests check change notification, recomputation, ownership, ID-indexed and
 * filtered lists and per-property listeners. Test parallelization is off for the whole assembly.
 */
using System.Collections.Generic;
using System.ComponentModel;
using XAMLUtilities;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;
using Xunit;

// The library's type registries are built for one (UI) thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Uses the owner-inferring this.UpdatePropertyValue forms the library itself uses.
public class Hero : BaseOwnedObject, IDataItem
{
    /// <summary>
    /// Records each OnLevelChanged call so tests can check the old value it received.
    /// </summary>
    public List<string> Log = new List<string>();
    string name, id; int level, total; Hero pet;

    [Serialize]
    public string Name { get { return name; } set { this.UpdatePropertyValue(ref name, value); } }

    [Serialize]
    public string ID { get { return id; } set { this.UpdatePropertyValue(ref id, value); } }

    /// <summary>
    /// Changing Level invalidates Total and calls OnLevelChanged with the previous value.
    /// </summary>
    [Serialize, DependentProperty("Total"), CallOnChangedMethod(PassOldValue = true)]
    public int Level { get { return level; } set { this.UpdatePropertyValue("Level", ref level, value); } }
    void OnLevelChanged(int old) { Log.Add("level was " + old); }

    /// <summary>
    /// The update method recomputes Total whenever a property it depends on changes.
    /// </summary>
    [CallUpdateMethod]
    public int Total { get { return total; } set { this.UpdatePropertyValue(ref total, value); } }
    void UpdateTotal() { Total = Level * 2; }

    [Serialize, OwnedObject]
    public Hero Pet { get { return pet; } set { this.UpdatePropertyValue(ref pet, value); } }
}

public class ModelTests
{
    [Fact]
    public void PropertyEngineNotifiesRecomputesAndCallsChangeMethods()
    {
        var h = new Hero();
        var names = new List<string>();
        h.PropertyChanged += (s, e) => names.Add(e.PropertyName);
        h.Name = "Ann";
        // Setting the same value again raises no notification, so "Name" appears only once.
        h.Name = "Ann";
        h.Level = 3;
        Assert.Equal(6, h.Total);
        // The change method saw the old value 0.
        Assert.Equal(new[] { "level was 0" }, h.Log);
        // Invalidation runs UpdateTotal (its own change) and then notifies Total once more.
        Assert.Equal(new[] { "Name", "Total", "Total", "Level" }, names);
    }

    [Fact]
    public void OwnedObjectTakesAndReleasesItsOwner()
    {
        var h = new Hero(); var pet = new Hero();
        h.Pet = pet;
        Assert.Same(h, pet.GetOwner<Hero>());
        // Clearing the property releases the pet's owner.
        h.Pet = null;
        Assert.Null(pet.Owner);
    }

    [Fact]
    public void IndexedListReplacesItemsWithTheSameIdAndFindsById()
    {
        var list = new IndexedObservableList<Hero> { new Hero { ID = "a", Name = "old" }, new Hero { ID = "b" } };
        // An item with an existing ID replaces the old one instead of adding, keeping Count at 2.
        list.Add(new Hero { ID = "a", Name = "new" });
        Assert.Equal(2, list.Count);
        Assert.Equal("new", list.FindByID("a").Name);
        // The replacement is appended, leaving "b" at index 0, so removing index 0 takes "b" away.
        list.RemoveAt(0);
        Assert.Null(list.FindByID("b"));
    }

    [Fact]
    public void ObservableListFiltersInsertedItems()
    {
        // A null from the filter drops the item; any other result is stored in its place.
        var list = new ObservableList<string> { ItemFilter = s => s == "skip" ? null : s.ToUpper() };
        list.Add("x");
        list.Add("skip");
        Assert.Equal(new[] { "X" }, list);
    }

    [Fact]
    public void PropertyListenerHearsOnlyItsPropertyUntilRemoved()
    {
        var h = new Hero(); var heard = new List<string>();
        var key = new EventKey(false, h, "test");
        h.AddPropertyChangedListener(key, "Name", (s, k, e) => heard.Add(e.PropertyName));
        // The listener is tied to "Name", so the Level change is not heard.
        h.Name = "a"; h.Level = 1;
        h.RemovePropertyChangedListener(key, "Name");
        // After removal, this change is not heard either.
        h.Name = "b";
        Assert.Equal(new[] { "Name" }, heard);
    }
}
