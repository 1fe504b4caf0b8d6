using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace DataBinding
{
    /// <summary>
    /// A collection that can tell bound views to re-read items without changing them. WPF builds an
    /// ObservableListView for it through ICollectionViewFactory.
    /// </summary>
    public class ObservableList<TElementType> : ObservableCollection<TElementType>, IObservableList, ICollectionViewFactory
    {
        #region Constructors
        public ObservableList()
        { }

        public ObservableList(IEnumerable<TElementType> collection)
            : base(collection)
        { }

        public ObservableList(List<TElementType> list)
            : base(list)
        { }

        #endregion

        public void Refresh()
        {
            // Reset makes every view rebuild from the list; the list's contents are untouched.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RefreshItem(TElementType item)
        {
            // A Replace whose old and new item are the same object, which ObservableListView
            // handles as an edit.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item));
        }

        public void RefreshItem(object item)
        {
			// The cast throws for an item that is not a TElementType.
			RefreshItem((TElementType)item);
        }

        ICollectionView ICollectionViewFactory.CreateView()
        {
            return new ObservableListView(this);
        }
    }

    /// <summary>
    /// Allows for refreshing without duplication of fields within a ListCollectionView class.
    /// </summary>
    public class ObservableListView : ListCollectionView
    {
        public ObservableListView(System.Collections.IList list) : base(list)
        {
        }

        protected override void ProcessCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // special case replacing an item with itself and call EditItem CommitEdit instead
            if (args.Action == NotifyCollectionChangedAction.Replace && args.NewItems[0] == args.OldItems[0])
            {
                // save off current item
                object currentItem = CurrentItem;
                // propogate "Replace" notification as an edit
                EditItem(args.NewItems[0]);
                // The edit lets the view re-apply its sorting and filtering to that one item. The
                // current item is saved and restored around it.
                CommitEdit();
                // Move the Current Item back to what it was before
                MoveCurrentTo(currentItem);
            }
            else
                base.ProcessCollectionChanged(args);
        }
    }

	/// <summary>
    /// Allows for replacing underlying base model with a different one while keeping the list intact.
    /// </summary>
    public class ObservableViewModelListView : ObservableListView, IWeakEventListener
    {
        public IViewModelOwnershipContext OwnershipContext { get; set; }

        public IObservableList RealList { get; set; }

        /// <summary>
        /// The view shows view models held in an internal list, while RealList holds the models. It
        /// starts with one view model per existing model, in order.
        /// </summary>
        public ObservableViewModelListView(IObservableList list, IViewModelOwnershipContext context) : base(new ObservableList<object>())
        {
            OwnershipContext = context;
			RealList = list;
            // A weak listener, so the source list does not keep this view alive.
            CollectionChangedEventManager.AddListener(list, this);

            foreach (var item in list)
			{
				InternalList.Add(GetViewModel(item));
			}
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(CollectionChangedEventManager))
			{
				SynchronizeList(e as NotifyCollectionChangedEventArgs);
			}
			else if (managerType == typeof(PropertyChangedEventManager))
			{
                HandleModelChanged(sender as IWrapperViewModel);
			}
			else
			{
				return false;
			}
			return true;
		}

        private void HandleModelChanged(IWrapperViewModel obj)
        {
            var index = ((System.Collections.IList)SourceCollection).IndexOf(obj);
            // Writes a wrapper's new model back to the same position in RealList, which the source
            // list of view models keeps while the view itself may be sorted or filtered. Equal
            // values are skipped, which ends the round trip when SynchronizeList sets Model from a
            // Replace.
            if (object.Equals(RealList[index], obj.Model) == false)
                ((System.Collections.IList)RealList)[index] = obj.Model;
        }

        private void SynchronizeList(NotifyCollectionChangedEventArgs args)
        {
			// New items are placed consecutively from NewStartingIndex. Changes go to the source
			// list, which keeps RealList's order, and the view follows it through its own events.
			int index = args.NewStartingIndex;
            IWrapperViewModel replace;
            var viewModels = (ObservableList<object>)SourceCollection;

			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var item in args.NewItems)
					{
						viewModels.Insert(index++, GetViewModel(item));
					}
					break;

				case NotifyCollectionChangedAction.Replace:
					foreach (var item in args.NewItems)
					{
						replace = viewModels[index] as IWrapperViewModel;
						// A wrapper that accepts the new model is reused with its state and
						// listeners; otherwise a new view model replaces it.
						if (replace != null && replace.CanWrapModel(item))
							replace.Model = item;
						else
							viewModels[index] = GetViewModel(item);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (var item in args.OldItems)
					{
						viewModels.RemoveAt(args.OldStartingIndex);
					}
					break;

				case NotifyCollectionChangedAction.Move:
					viewModels.Move(args.OldStartingIndex, args.NewStartingIndex);
					break;

				case NotifyCollectionChangedAction.Reset:
					viewModels.Clear();
					foreach (var item in RealList)
					{
						viewModels.Add(GetViewModel(item));
					}
					break;
			}
		}

		private object GetViewModel(object o)
		{
			var model = ViewModel.CreateViewModel(o, OwnershipContext);

			var wrapper = model as IWrapperViewModel;
            if (wrapper != null)
				PropertyChangedEventManager.AddListener(wrapper, this, "Model");

			return model;
		}
	}
}
