using System;
using System.Windows.Controls;
using System.Windows.Data;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.UIHelpers.DragDropUtilities
{
    /// <summary>
    /// Is used in conjunction with <see cref="DragAndDrop"/> to be able to keep track of the order
    /// inside of ItemsControls.
    /// </summary>
    public class DraggableViewModel : XAMLUtilities.ViewModel.ViewModelBase, ICloneable
    {
        private int originalIndex;
        private IWrapperViewModel originalItem;
        private ItemsControl sourceList;

        /// <summary>
        /// Setting Model to null, as a move onto a content area does, removes the item at
        /// OriginalIndex from the source list. SourceList.ItemsSource must be a ListCollectionView,
        /// or the cast throws.
        /// </summary>
        protected override void OnModelChanged(object oldValue)
        {
            base.OnModelChanged(oldValue);

            if (OriginalItem != null && Model == null)
                ((ListCollectionView)SourceList.ItemsSource).RemoveAt(OriginalIndex);
        }

        /// <summary>
        /// Keeps track of the position inside of the <see cref="ItemsControl"/>
        /// </summary>
        public int OriginalIndex
        {
            get { return originalIndex; }
            // The index is captured when the drag starts and is used for removal on a move.
            set { this.UpdatePropertyValue(nameof(OriginalIndex), ref originalIndex, value); }
        }

        /// <summary>
        /// Keeps track of the overlaying viewmodel.
        /// </summary>
        public IWrapperViewModel OriginalItem
        {
            get { return originalItem; }
            set { this.UpdatePropertyValue(nameof(OriginalItem), ref originalItem, value); }
        }

        /// <summary>
        /// Keeps track of the <see cref="ItemsControl"/>
        /// </summary>
        public ItemsControl SourceList
        {
            get { return sourceList; }
            set { this.UpdatePropertyValue(nameof(SourceList), ref sourceList, value); }
        }

        /// <summary>
        /// Returns a clone of the overlaying viewmodel.
        /// </summary>
        public override object Clone()
        {
            // Clones the wrapped original item, not this drag wrapper, so the copy inserted into
            // another list is a plain item.
            return ListHelpers.Clone(OriginalItem);
        }
    }
}
