/*
 * Observable list that mirrors a source list through Transform and pushes its own edits back
 * through Untransform, keeping the two lists in step in both directions. Source changes arrive
 * through a collection-changed listener, and PushChange replays them on this list. Changes to this
 * list are replayed on the source by the same method with the two functions swapped. The updating
 * counter stops the echo: a replay is skipped while another update runs, so a change is not
 * bounced back to the list it came from. ToAdd and ToRemove run for items entering or leaving
 * through Add, Remove and Replace events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.NotificationProperties
{
    public class TransformedList<TElementType> : ObservableList<TElementType>, ITransformedList
    {
        public IObservableList SourceList { get; set; }

        public Func<object, TElementType> Transform { get; set; }

        public Func<TElementType, object> Untransform { get; set; }

        public Action<TransformedList<TElementType>, TElementType> ToAdd { get; set; }

        public Action<TransformedList<TElementType>, TElementType> ToRemove { get; set; }

        public TransformedList(IObservableList sourceList, Func<object, TElementType> transform, Func<TElementType, object> untransform, Action<TransformedList<TElementType>, TElementType> add, Action<TransformedList<TElementType>, TElementType> remove)
        {
            SourceList = sourceList;
            Transform = transform;
            Untransform = untransform;
            ToAdd = add;
            ToRemove = remove;
            // ToAdd is assigned before this Reset, so the initial items also pass through it.
            // Because the Reset runs inside an update, filling this list is not pushed back to the
            // source.
            WeakEventHelpers.AddCollectionChangedListener(sourceList, new EventKey(true, this), SourceCollectionChanged);
            SourceCollectionChanged(sourceList, new EventKey(true, this), new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A counter rather than a flag, so nested updates each undo only their own level. Setting
        /// IsUpdating to true adds one and setting it to false subtracts one.
        /// </summary>
        private int updating = 0;

        public bool IsUpdating
        {
            get
            {
                return updating > 0;
            }
            set
            {
                if (value)
                    updating += 1;
                else
                    updating -= 1;
            }
        }

        /// <summary>
        /// skipIfInUpdate is true for replays between the lists. It is false for local bookkeeping
        /// that must run even during a replay but still marks the list as updating.
        /// </summary>
        private void Update(bool skipIfInUpdate, Action action)
        {
            if (skipIfInUpdate && IsUpdating)
                return;
            IsUpdating = true;
            try
            {
                action();
            }
            finally
            {
                IsUpdating = false;
            }
        }

        private static void SourceCollectionChanged(object sender, EventKey key, NotifyCollectionChangedEventArgs e)
        {
            var outputList = key.GetValue<TransformedList<TElementType>>(0);

            outputList.PushChange<object, TElementType>(e,
                outputList.SourceList,
                outputList,
                outputList.ReplaceElement,
                outputList.Transform,
                outputList.Untransform
                );
        }

        private void PushChange<TSourceElement, TTargetElement>(NotifyCollectionChangedEventArgs e, IObservableList source, IObservableList target, Action<TSourceElement, int> replace, Func<TSourceElement, TTargetElement> transform, Func<TTargetElement, TSourceElement> untransform)
        {
            Update(true, delegate
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            // Add: each new item is read from the source at its index,
                            // transformed, and inserted at the same index in the target.
                            for (int i = 0; i < e.NewItems.Count; i++)
                                target.PadAndInsert(i + e.NewStartingIndex, transform((TSourceElement)source[i + e.NewStartingIndex]));
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            // Remove: the same index is removed once per removed item, because
                            // later items shift down. Example: removing two items at index 3
                            // removes index 3 twice. The Count check skips the removal when the
                            // target is already shorter.
                            for (int i = 0; i < e.OldItems.Count; i++)
                                if (target.Count > e.OldStartingIndex)
                                    target.RemoveAt(e.OldStartingIndex);
                            break;
                        case NotifyCollectionChangedAction.Replace:
                            // Only NewItems[0] is passed on, and its index comes from IndexOf in
                            // the source rather than from NewStartingIndex.
                            replace((TSourceElement)e.NewItems[0], source.IndexOf(e.NewItems[0]));
                            break;
                        case NotifyCollectionChangedAction.Move:
                            {
                                // Move: the target's own items are taken out at the old index and
                                // reinserted from the new index, without transforming them again.
                                var moved = new List<object>();
                                for (int i = 0; i < e.OldItems.Count; i++)
                                {
                                    moved.Add(target[e.OldStartingIndex]);
                                    target.RemoveAt(e.OldStartingIndex);
                                }
                                for (int i = 0; i < moved.Count; i++)
                                    target.PadAndInsert(e.NewStartingIndex + i, moved[i]);
                            }
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            // Reset rebuilds the target from every source element. In the
                            // direction from this list to the source, this means a Reset of this
                            // list clears the source and refills it with Untransform of each
                            // element.
                            target.Clear();
                            foreach (TSourceElement element in source)
                                target.Add(transform(element));
                            break;
                    }
                });
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.Update(false, delegate
            {
                // A Replace of an item by itself (RefreshItem) keeps the item, so it is neither
                // released nor added again.
                bool replaced = e.Action == NotifyCollectionChangedAction.Replace && e.OldItems[0] != e.NewItems[0];
                if ((e.Action == NotifyCollectionChangedAction.Remove || replaced) && ToRemove != null)
                    foreach (TElementType oldItem in e.OldItems)
                        if (oldItem != null)
                            ToRemove(this, oldItem);
                if ((e.Action == NotifyCollectionChangedAction.Add || replaced) && ToAdd != null)
                    foreach (TElementType newItem in e.NewItems)
                        if (newItem != null)
                            ToAdd(this, newItem);

            }
            );
            // Subscribers are notified before the change is pushed to the source. If the change
            // came from the source, IsUpdating is still set and that push is skipped.
            base.OnCollectionChanged(e);
            this.PushChange<TElementType, object>(e,
                this,
                SourceList,
                ReplaceSourceElement,
                this.Untransform,
                this.Transform);
        }

        /// <summary>
        /// Writes back only when the untransformed value differs by reference from the source
        /// entry, so a round trip that yields the same object raises no change in the source. Any
        /// exception from the write is caught and ignored.
        /// </summary>
        protected virtual void ReplaceSourceElement(TElementType element, int index)
        {
            try
            {
                if (Untransform != null)
                {
                    var untransformedElement = Untransform(element);
                    if (untransformedElement != SourceList[index])
                        ((IList)SourceList)[index] = untransformedElement;
                }
            }
            catch
            {
            }
        }
        protected virtual void ReplaceElement(object element, int index)
        {
            // Called when the source reports a Replace: the source element is transformed again
            // and set at the index, which raises a Replace on this list.
            this[index] = Transform(element);
        }
    }
}
