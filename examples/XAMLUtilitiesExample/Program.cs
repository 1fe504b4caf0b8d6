/*
 * Walks through XAMLUtilities without WPF. A Hero's setters all go through UpdatePropertyValue,
 * with attributes on each property, and a Party holds one Hero as its OwnedObject leader; Main
 * moves the leader on and off the party and prints the owner each time. The party is then written
 * to XML and read back in two sessions on one DataSerializerContext, and a DelegateCommand levels
 * up the leader read from that copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities;
using XAMLUtilities.Attributes;
using XAMLUtilities.Commands;
using XAMLUtilities.IO;
using XAMLUtilities.OwnedObjects;

// A short tour of the parts of XAMLUtilities that need no WPF: properties run by the storage
// attributes, owned objects and their owner, a DataSerializer XML round trip and a DelegateCommand.
public class Program
{
    public class Hero : BaseOwnedObject
    {
        string name; int level, hitPoints; List<string> powers = new List<string>();

        [Serialize]
        public string Name { get { return name; } set { this.UpdatePropertyValue(ref name, value); } }

        /// <summary>
        /// Level lists HitPoints as its dependent; UpdateHitPoints below is the only code that sets
        /// HitPoints from Level, and OnLevelChanged takes the previous level as its argument.
        /// </summary>
        [Serialize, DependentProperty("HitPoints"), CallOnChangedMethod(PassOldValue = true)]
        public int Level { get { return level; } set { this.UpdatePropertyValue(ref level, value); } }
        void OnLevelChanged(int old) { Console.WriteLine(Name + " was level " + old); }

        [CallUpdateMethod]
        public int HitPoints { get { return hitPoints; } set { this.UpdatePropertyValue(ref hitPoints, value); } }
        /// <summary>
        /// At level 2 this gives 10 + 5 * 2 = 20 hit points, and at level 3 it gives 25.
        /// </summary>
        void UpdateHitPoints() { HitPoints = 10 + 5 * Level; }

        [Serialize]
        public List<string> Powers { get { return powers; } set { this.UpdatePropertyValue(ref powers, value); } }
    }

    public class Party : BaseOwnedObject
    {
        string name; Hero leader;

        [Serialize]
        public string Name { get { return name; } set { this.UpdatePropertyValue(ref name, value); } }

        [Serialize, OwnedObject]
        public Hero Leader { get { return leader; } set { this.UpdatePropertyValue(ref leader, value); } }
    }

    static void Main()
    {
        var ann = new Hero { Name = "Ann" };
        ann.PropertyChanged += (s, e) => Console.WriteLine("changed: " + e.PropertyName);
        ann.Level = 2;
        Console.WriteLine(ann.Name + ": level " + ann.Level + ", " + ann.HitPoints + " hit points");

        var party = new Party { Name = "Company" };
        party.Leader = ann;
        Console.WriteLine("Ann's owner: " + ann.GetOwner<Party>().Name);
        party.Leader = null;
        Console.WriteLine("Ann's owner after stepping down: " + (ann.Owner ?? "none"));
        // Ann is reassigned so the party written below has a leader; the powers are added to the
        // list in place, which does not pass through the Powers setter.
        party.Leader = ann;
        ann.Powers.Add("Second Wind");
        ann.Powers.Add("Melee Basic Attack");

        var xml = new StringBuilder();
        // One context serves both the write session and the read session; the mode combines header
        // and body handling as flags.
        var context = new DataSerializerContext(null, null, null, false, SerializationMode.HandleHeader | SerializationMode.HandleBody);
        context.ExecuteSerializationSession(() =>
        {
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
                DataSerializer.SerializeObject(writer, party, "Party", typeof(Party));
        });
        Console.WriteLine(xml);
        Party copy = null;
        // The read runs in a second session on the same context and parses the text the first
        // session wrote, through an XPathDocument navigator.
        context.ExecuteSerializationSession(() =>
            copy = (Party)DataSerializer.DeserializeObject(new XPathDocument(new StringReader(xml.ToString())).CreateNavigator().OpenForDeserialization(), null, "Party", typeof(Party)));
        // The owner printed here is looked up from the copy's leader, so it names the deserialised
        // party and not the original one.
        var leader = copy.Leader;
        Console.WriteLine("read back: " + leader.Name + ", level " + leader.Level + ", " + leader.HitPoints + " hit points, powers "
            + string.Join(", ", leader.Powers) + "; leads " + leader.GetOwner<Party>().Name);

        // CanExecute accepts only a Hero, so the check on null below prints false; Execute casts
        // its argument and raises Level by one, from level 2 to 3 on the copy.
        ICommand levelUp = new DelegateCommand { Execute = h => ((Hero)h).Level++, CanExecute = h => h is Hero };
        Console.WriteLine("level up can run on nothing: " + levelUp.CanExecute(null));
        levelUp.Execute(leader);
        Console.WriteLine(leader.Name + " is now level " + leader.Level + ", " + leader.HitPoints + " hit points");
    }
}
