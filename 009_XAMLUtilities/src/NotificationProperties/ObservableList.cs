/*
 * An ObservableCollection that can filter or substitute items as they are inserted and can raise
 * change notices without changing its contents. Refresh and RefreshItem let bound views redraw
 * after items change internally. ItemFilter is applied through FilterItem on each insert, and the
 * non-generic IObservableList members wrap the typed ones. Collection views created over this list
 * come from ObservableListView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.NotificationProperties
{
    public class ObservableList<TElementType> : ObservableCollection<TElementType>,
        IObservableList, INotifyCollectionChanged, ICollectionViewFactory
    {
        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<TElementType> collection)
            : base(collection)
        {
        }

        public ObservableList(List<TElementType> list)
            : base(list)
        {
        }

        public void Refresh()
        {
            // A Reset notice makes bound views re-read the whole list.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Does nothing for an item not in the list. For an equal item it uses the stored instance
        /// and reports it as both old and new without an index.
        /// </summary>
        public void RefreshItem(TElementType item)
        {
            var index = this.IndexOf(item);
            if (index != -1)
            {
                item = this[index];
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item));
            }
            
        }
    
        public void RefreshItem(object item)
        {
            // A value that is not a TElementType makes this cast throw.
            RefreshItem((TElementType)item);
        }

        public Func<TElementType, TElementType> ItemFilter { get; set; }

        object IObservableList.FilterItem(object item)
        {
            // Items of another type give null instead of passing through the filter.
            if (item is TElementType)
                return FilterItem((TElementType)item);
            else
                return null;
        }

        /// <summary>
        /// The filter may return a different instance, which is what gets stored.
        /// </summary>
        public TElementType FilterItem(TElementType p)
        {
            if (ItemFilter != null)
                return ItemFilter(p);

            return p;
        }

        /// <summary>
        /// Only inserts are filtered, and an item the filter turns to null is left out. Items
        /// replaced through the indexer, and items present before ItemFilter was set, are not.
        /// </summary>
        protected override void InsertItem(int index, TElementType item)
        {
            var filtered = FilterItem(item);
            if (filtered != null)
                base.InsertItem(index, filtered);
        }

        #region ICollectionViewFactory Members

        System.ComponentModel.ICollectionView ICollectionViewFactory.CreateView()
        {
            return new ObservableListView(this);
        }

        #endregion
    }
}
