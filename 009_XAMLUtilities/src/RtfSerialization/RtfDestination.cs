/*
 * A plain sequence of items, saved one after another with no braces or control word of its own.
 * RtfGroup uses it to hold its contents. The explicit IRtfDestination.Items returns the same list
 * as an untyped IList, so items added through either view end up in one list.
 */
using System.Collections.Generic;
using XAMLUtilities.RtfSerialization.Interfaces;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfDestination<TItemType> : RtfItem, IRtfDestination where TItemType : RtfItem
    {
        public RtfDestination()
        {
            Items = new List<TItemType>();
        }

        public List<TItemType> Items { get; private set; }

        public override void Save(RtfContext context)
        {
            foreach (var item in Items)
            {
                // Items are saved in list order, and each one writes to the context's current
                // output.
                item.Save(context);
            }
        }

        System.Collections.IList IRtfDestination.Items
        {
            get
            {
                return this.Items;
            }
        }
    }

    public class RtfDestination : RtfDestination<RtfItem>
    {
    }

    public class RtfBody : RtfDestination
    {
    }
}
