/*
 * Drives the property-change helpers of BaseOwnedObject through Hero, whose properties each use a
 * different UpdatePropertyValue form and storage attribute. A set raises PropertyChanged under the
 * property's name unless the value is equal. The attributes make Total recompute from Age, Level
 * and the friend's Age, and pass the old level to OnLevelChanged.
 */
using System.Collections.Generic;
using DataBinding;
using Xunit;

// The library's property-store registry is built for one (UI) thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Calls UpdatePropertyValue bare and through base. in each form 001 and 005 use.
public class Hero : BaseOwnedObject
{
    public List<string> Log = new List<string>();
    string name; int age, level, total; Hero friend;

    public string Name { get { return name; } set { UpdatePropertyValue("Name", ref name, value); } }

    [InvalidatePropertyStorage(PropertyToInvalidate = "Total")]
    public int Age { get { return age; } set { base.UpdatePropertyValue("Age", ref age, value, a => Log.Add("action " + a)); } }

    [DependentProperty("Total"), CallOnChangedMethod(PassOldValue = true)]
    public int Level { get { return level; } set { base.UpdatePropertyValue<Hero, int>("Level", ref level, value); } }
    void OnLevelChanged(int old) { Log.Add("level was " + old); }

    [InvalidateOnPropertyChange, DependentProperty("Total")]
    public Hero Friend { get { return friend; } set { UpdatePropertyValue(() => Friend, ref friend, value); } }

    [CallUpdateMethod]
    public int Total { get { return total; } set { this.UpdatePropertyValue("Total", ref total, value); } }
    /// <summary>
    /// Total's value comes from this sum: in the second test, Age 2 + Level 5 + no friend Age 0 =
    /// 7.
    /// </summary>
    void UpdateTotal() { Total = Age + Level + (Friend == null ? 0 : Friend.Age); }
}

public class NotificationTests
{
    [Fact]
    public void EachCallFormNotifiesUnderItsPropertyNameAndSkipsEqualValues()
    {
        var h = new Hero();
        h.PropertyChanged += (s, e) => h.Log.Add(e.PropertyName);
        h.Name = "Ann";
        h.Name = "Ann";
        h.Friend = new Hero();
        h.Age = 3;
        // The second "Ann" adds nothing; each Friend and Age set also raises Total, and Age's
        // action logs before Age's own notification.
        Assert.Equal(new[] { "Name", "Total", "Friend", "Total", "Total", "action 3", "Age" }, h.Log);
    }

    [Fact]
    public void StorageAttributesRecomputeDependentsAndCallChangeMethods()
    {
        var h = new Hero { Age = 2, Friend = new Hero() };
        h.Level = 5;
        Assert.Equal(7, h.Total);
        Assert.Contains("level was 0", h.Log);
        // InvalidateOnPropertyChange on Friend lets a change inside the friend recompute Total: 2
        // + 5 + 10 = 17.
        h.Friend.Age = 10;
        Assert.Equal(17, h.Total);
    }

    [Fact]
    public void AStoreWithAnOwnerNotifiesANameItsTypeHasNoPropertyFor()
    {
        var store = new NotifyPropertyChangedBase(new Hero());
        var names = new List<string>();
        store.PropertyChanged += (s, e) => names.Add(e.PropertyName);
        string title = null;
        store.UpdatePropertyValue("Title", ref title, "Sir");
        Assert.Equal(new[] { "Title" }, names);
    }
}
