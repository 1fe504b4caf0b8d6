/*
 * A collection view that handles a Replace notification swapping a non-null item with itself as an
 * in-place edit. It runs EditItem and CommitEdit on that item, so the view reapplies its sorting
 * and filtering, and it restores the previous current item. Every other change goes to the base
 * handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections.Specialized;
using System.Windows.Data;

namespace XAMLUtilities.NotificationProperties
{
    public class ObservableListView : ListCollectionView
    {
        public ObservableListView(IList list)
            : base(list) { }

        protected override void ProcessCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Replace &&
                args.NewItems[0] == args.OldItems[0] &&
                args.NewItems[0] != null)
            {
                object curr = CurrentItem;

                EditItem(args.NewItems[0]);
                CommitEdit();

                MoveCurrentTo(curr);
                return;
            }

            base.ProcessCollectionChanged(args);
        }
    }
}
