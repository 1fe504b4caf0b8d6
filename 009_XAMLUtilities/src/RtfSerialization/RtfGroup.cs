/*
 * A control word together with its contents, saved in braces as '{', the word, the contents and
 * then '}'. Contents is a destination of TItemType items, and Items and Add act on its list.
 * SaveBody is the hook for changing what follows the word; RtfDocument overrides it to write the
 * header first.
 */
using System.Collections.Generic;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfGroup<TItemType> : RtfControlWord where TItemType : RtfItem
    {
        public RtfGroup()
        {
            Contents = new RtfDestination<TItemType>();
        }

        public RtfGroup(string controlWord, object controlParameter)
            : base(controlWord, controlParameter)
        {
            Contents = new RtfDestination<TItemType>();
        }

        public RtfDestination<TItemType> Contents { get; set; }

        /// <summary>
        /// Items reads through Contents each time, so replacing Contents also changes what Items
        /// returns.
        /// </summary>
        public List<TItemType> Items { get { return Contents.Items; } }

        public void Add(TItemType item)
        {
            Contents.Items.Add(item);
        }

        public override void Save(RtfContext context)
        {
            context.WriteGroup(_ =>
            {
                base.Save(context);
                SaveBody(context);
            });
        }

        protected virtual void SaveBody(RtfContext context)
        {
            Contents.Save(context);
        }
    }
}
