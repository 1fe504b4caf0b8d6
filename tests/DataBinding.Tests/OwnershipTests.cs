/*
 * Checks ownership links in the binding library. An OwnedList property makes the owning Party the
 * Owner of each member and the list its ParentList, and adding or removing items sets or clears
 * both. An OwnedObject property does the same for one value. GetOwner walks up the owner chain to
 * the first owner of the asked type. ObservableList raises Reset on Refresh, and a
 * RefreshListPropertyStorage property raises Replace for its own item.
 */
using System.Collections;
using System.Collections.Specialized;
using DataBinding;
using Xunit;

public class Campaign : BaseOwnedObject { }

public class Member : BaseListedObject<Party, IList>
{
    string name;
    [RefreshListPropertyStorage]
    public string Name { get { return name; } set { UpdatePropertyValue("Name", ref name, value); } }
}

public class Party : BaseOwnedObject
{
    ObservableList<Member> members; Member leader;

    [OwnedList]
    public ObservableList<Member> Members { get { return members; } set { UpdatePropertyValue("Members", ref members, value); } }

    [OwnedObject]
    public Member Leader { get { return leader; } set { UpdatePropertyValue("Leader", ref leader, value); } }
}

public class OwnershipTests
{
    [Fact]
    public void OwnedListAndOwnedObjectSetAndClearOwnersAndGetOwnerWalksUp()
    {
        var campaign = new Campaign();
        var a = new Member();
        // Member a is already in the list when it is assigned, and still gets the Party as its
        // owner.
        var party = new Party { Owner = campaign, Members = new ObservableList<Member> { a } };
        Assert.Same(party, a.Owner);
        Assert.Same(party.Members, a.ParentList);
        var b = new Member();
        party.Members.Add(b);
        party.Members.Remove(a);
        Assert.Same(party, b.Owner);
        Assert.Null(a.Owner);
        Assert.Null(a.ParentList);
        // The walk passes the Party to reach the Campaign; with no owner of type string, it yields
        // null.
        Assert.Same(campaign, b.GetOwner<Campaign>());
        Assert.Null(b.GetOwner<string>());

        party.Leader = a;
        Assert.Same(party, a.Owner);
        // Clearing the property clears the old value's Owner, as removing from the list does.
        party.Leader = null;
        Assert.Null(a.Owner);
    }

    [Fact]
    public void ObservableListRefreshesAllOrOneItemAndAListedItemAsksForItsRefresh()
    {
        var m = new Member();
        var list = new ObservableList<Member> { m };
        new Party { Members = list };
        var events = new System.Collections.Generic.List<NotifyCollectionChangedEventArgs>();
        list.CollectionChanged += (s, e) => events.Add(e);
        list.Refresh();
        m.Name = "Bo";
        Assert.Equal(NotifyCollectionChangedAction.Reset, events[0].Action);
        Assert.Equal(NotifyCollectionChangedAction.Replace, events[1].Action);
        Assert.Same(m, events[1].NewItems[0]);
        Assert.Same(m, events[1].OldItems[0]);
    }
}
