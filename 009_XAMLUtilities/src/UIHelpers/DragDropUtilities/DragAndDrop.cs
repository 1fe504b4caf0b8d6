/*
 * Attaches drag sources and drop targets to WPF elements through attached properties whose change
 * callbacks first remove and then re-add the routed event handlers, so setting a property twice
 * never doubles a handler. A left mouse press on a drag source hands the element, its drag style
 * key and a lazily built "Object" DataObject to DragWindow, together with the callback that
 * removes the insertion adorner. Single content drop targets copy the dragged Model into the
 * IWrapperViewModel held as their Content. Items control drop targets insert the dragged wrapper
 * into the source collection behind a ListCollectionView, either reordering within the same
 * control or inserting a clone. One static InsertionAdorner is shared by every items control and
 * marks the insertion point while dragging.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using XAMLUtilities.Controls;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.UIHelpers.DragDropUtilities
{
    /// <summary>
    /// Attached properties which can be used to provide drag and drop functionality between views, and reordering inside of itemscontrols.
    /// Need to be used in conjunction with <see cref="IWrapperViewModel"/> objects for the dragged items.
    /// </summary>
    public static class DragAndDrop
    {
        /// <summary>
        /// The single insertion marker for all items controls. It is created on item drag enter,
        /// updated on drag over, and removed on drag leave, by a replacing adorner, or by the
        /// callback given to DragWindow. Creating a new one always detaches the previous one first,
        /// so at most one exists.
        /// </summary>
        private static InsertionAdorner insertionAdorner;

        /// <summary>
        /// Inherited flag read by the drop cue handler on the nearest ContentControl ancestor of an
        /// items control; when it is false there, ShowDropCues is set to false instead of being
        /// computed.
        /// </summary>
        public static readonly DependencyProperty ShouldShowDropCuesProperty =
            DependencyProperty.RegisterAttached("ShouldShowDropCues", typeof(bool), typeof(DragAndDrop), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetShouldShowDropCues(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShouldShowDropCuesProperty);
        }

        public static void SetShouldShowDropCues(DependencyObject obj, bool value)
        {
            obj.SetValue(ShouldShowDropCuesProperty, value);
        }

        /// <summary>
        /// Determines whether a Drop cue is displayed.
        /// </summary>
        public static readonly DependencyProperty ShowDropCuesProperty =
            DependencyProperty.RegisterAttached(
                "ShowDropCues",
                typeof(bool),
                typeof(DragAndDrop),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetShowDropCues(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowDropCuesProperty);
        }

        public static void SetShowDropCues(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowDropCuesProperty, value);
        }

        /// <summary>
        /// Used on control level to override default drag style.
        /// Can be used directly or with <see cref="DragStyles"/>
        /// </summary>
        public static readonly DependencyProperty DragStyleKeyProperty =
            DependencyProperty.RegisterAttached(
                "DragStyleKey",
                typeof(object),
                typeof(DragAndDrop),
                new UIPropertyMetadata(null));

        public static object GetDragStyleKey(DependencyObject obj)
        {
            return obj.GetValue(DragStyleKeyProperty);
        }

        public static void SetDragStyleKey(DependencyObject obj, object value)
        {
            obj.SetValue(DragStyleKeyProperty, value);
        }

        /// <summary>
        /// Wraps the payload in a DataObject under the "Object" format, which every drop handler
        /// here reads back. The payload comes from the data delegate when given and non-null, else
        /// from the element's Content, else from its DataContext. The factory is passed as a
        /// lambda, so the DataObject is only built when DragWindow invokes it.
        /// DetachInsertionAdorner is passed along so DragWindow can remove the shared marker.
        /// </summary>
        private static void HandleMouseLeftButtonDown(DependencyObject sender, Func<object> data, MouseEventArgs e)
        {
            DragWindow.HandleMouseLeftButtonDown(sender, e, GetDragStyleKey(sender), () => new DataObject("Object", data?.Invoke() ?? sender.GetValue(ContentControl.ContentProperty) ?? sender.GetValue(FrameworkElement.DataContextProperty)), DetachInsertionAdorner);
        }

        /// <summary>
        /// Determines the allowed drag effects on control level.
        /// Used in conjunction with the <see cref="DraggableViewModel"/>.
        /// In a MVVM environment this would normally be a viewmodel, which is set as Content:
        /// https://wpf-tutorial.com/dragndrop/dragging-from-an-itemscontrol/
        /// </summary>
        public static readonly DependencyProperty AllowedDragEffectsProperty =
            DependencyProperty.RegisterAttached(
                "AllowedDragEffects",
                typeof(DragDropEffects),
                typeof(DragAndDrop),
                new UIPropertyMetadata(DragDropEffects.None, AllowedDragEffectsChanged));

        public static DragDropEffects GetAllowedDragEffects(DependencyObject obj)
        {
            return (DragDropEffects)obj.GetValue(AllowedDragEffectsProperty);
        }

        public static void SetAllowedDragEffects(DependencyObject obj, DragDropEffects value)
        {
            obj.SetValue(AllowedDragEffectsProperty, value);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps at most one PreviewMouseLeftButtonDown handler
        /// per element, and None leaves it unsubscribed; removing a handler that was never added
        /// does nothing. The property must be set on an IInputElement.
        /// </summary>
        private static void AllowedDragEffectsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var value = (DragDropEffects)e.NewValue;
            UnsubscribeFromContentDragEvent(sender);

            if (value != DragDropEffects.None)
                SubscribeToContentDragEvent(sender);
        }

        private static void SubscribeToContentDragEvent(object sender)
        {
            (sender as IInputElement).PreviewMouseLeftButtonDown += control_MouseLeftButtonDown;
        }

        /// <summary>
        /// No data delegate is given, so the drag payload is the element's Content or DataContext.
        /// </summary>
        private static void control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandleMouseLeftButtonDown(sender as DependencyObject, null, e);
        }

        /// <summary>
        /// Clearing the field after Detach lets CreateInsertionAdorner build a new marker and makes
        /// a second call do nothing.
        /// </summary>
        private static void DetachInsertionAdorner()
        {
            if (insertionAdorner != null)
            {
                insertionAdorner.Detach();
                insertionAdorner = null;
            }
        }

        private static void UnsubscribeFromContentDragEvent(object sender)
        {
            (sender as IInputElement).PreviewMouseLeftButtonDown -= control_MouseLeftButtonDown;
        }

        /// <summary>
        /// Enables the Drag and Drop of objects inside of an itemscontrol.
        /// Needs to be used in conjunction with <see cref="AllowItemDropProperty"/>.
        /// In order to move items, you need to specify the allowed drop effects:
        /// https://wpf-tutorial.com/dragndrop/dragging-from-an-itemscontrol/ 
        /// </summary>
        public static readonly DependencyProperty AllowItemDragProperty =
            DependencyProperty.RegisterAttached(
                "AllowItemDrag",
                typeof(bool),
                typeof(DragAndDrop),
                new UIPropertyMetadata(false, AllowItemDragChanged));

        public static bool GetAllowItemDrag(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowItemDragProperty);
        }

        public static void SetAllowItemDrag(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowItemDragProperty, value);
        }


        /// <summary>
        /// Same remove-then-add pattern as AllowedDragEffectsChanged, but the handler goes on the
        /// ItemsControl itself, so one subscription covers clicks on every item. The property must
        /// be set on an ItemsControl.
        /// </summary>
        private static void AllowItemDragChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var value = (bool)e.NewValue;
            UnsubscribeFromItemDragEvent(sender);

            if (value)
                SubscribeToItemDragEvent(sender);
        }

        private static void SubscribeToItemDragEvent(object sender)
        {
            var itemsControl = sender as ItemsControl;
            itemsControl.PreviewMouseLeftButtonDown += itemsControl_MouseLeftButtonDown;
        }

        private static void UnsubscribeFromItemDragEvent(object sender)
        {
            var itemsControl = sender as ItemsControl;
            itemsControl.PreviewMouseLeftButtonDown -= itemsControl_MouseLeftButtonDown;
        }

        /// <summary>
        /// Starts an item drag whose payload is a DraggableViewModel recording where the item came
        /// from; itemsControl_Drop uses it to tell a reorder within this control from a drop coming
        /// from elsewhere.
        /// </summary>
        private static void itemsControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var element = itemsControl.ContainerFromElement(e.OriginalSource as DependencyObject) as FrameworkElement;
            // ContainerFromElement walks up from the clicked element to its item container; clicks
            // on empty space yield null and start no drag.
            if (element == null)
                return;

            // The item's Content must be an IWrapperViewModel. OriginalIndex is the container's
            // index in the generator, and SourceList keeps this control. When the payload's Model
            // is later set to null, DraggableViewModel removes the item at OriginalIndex from
            // SourceList's view.
            HandleMouseLeftButtonDown(element, () =>
            {
                var dragData = element.GetValue(ContentControl.ContentProperty) as IWrapperViewModel;
                return new DraggableViewModel
                {
                    Model = dragData.DragModel,
                    OriginalItem = dragData,
                    OriginalIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(element),
                    SourceList = itemsControl
                };
            }, e);
        }

        /// <summary>
        /// Determines the allowed drop effects on control level.
        /// Used in conjunction with the <see cref="IWrapperViewModel"/>.
        /// </summary>
        public static readonly DependencyProperty AllowedDropEffectsProperty =
            DependencyProperty.RegisterAttached(
                "AllowedDropEffects",
                typeof(DragDropEffects),
                typeof(DragAndDrop),
                new UIPropertyMetadata(DragDropEffects.None, AllowedDropEffectsChanged));


        public static DragDropEffects GetAllowedDropEffects(DependencyObject obj)
        {
            return (DragDropEffects)obj.GetValue(AllowedDropEffectsProperty);
        }

        public static void SetAllowedDropEffects(DependencyObject obj, DragDropEffects value)
        {
            obj.SetValue(AllowedDropEffectsProperty, value);
        }

        /// <summary>
        /// Determines whether or not a control is the current drop target.
        /// </summary>
        public static readonly DependencyProperty IsCurrentDropTargetProperty =
            DependencyProperty.RegisterAttached(
                "IsCurrentDropTarget",
                typeof(bool),
                typeof(DragAndDrop),
                new UIPropertyMetadata(true));

        public static bool GetIsCurrentDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCurrentDropTargetProperty);

        }

        public static void SetIsCurrentDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCurrentDropTargetProperty, value);
        }

        /// <summary>
        /// Same remove-then-add pattern as on the drag side; None leaves the element with AllowDrop
        /// false and no drop handlers. The value itself is what control_DragEnter reports as the
        /// drag effect.
        /// </summary>
        private static void AllowedDropEffectsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var value = (DragDropEffects)e.NewValue;
            UnsubscribeFromContentDropEvent(sender);

            if (value != DragDropEffects.None)
                SubscribeToContentDropEvent(sender);
        }

        /// <summary>
        /// Requires a FrameworkElement whose Content is an IWrapperViewModel, because the handlers
        /// that check or accept a drop dereference that Content.
        /// </summary>
        private static void SubscribeToContentDropEvent(object sender)
        {
            var control = sender as FrameworkElement;
            // WPF raises no drag events on an element unless AllowDrop is true.
            control.AllowDrop = true;
            control.GiveFeedback += control_GiveFeedback;
            control.DragEnter += control_DragEnter;
            control.DragLeave += control_DragLeave;
            control.DragOver += control_DragOver;
            control.Drop += control_Drop;
        }

        /// <summary>
        /// Accepts a drop by copying the dragged wrapper's Model into this element's wrapper; the
        /// dragged wrapper object itself is not inserted anywhere.
        /// </summary>
        private static void control_Drop(object sender, DragEventArgs e)
        {
            if (!CheckCanWrapData(sender, e))
                return;

            var control = sender as DependencyObject;
            var wrapper = control.GetValue(ContentControl.ContentProperty) as IWrapperViewModel;

            var draggedData = e.Data.GetData("Object") as IWrapperViewModel;
            wrapper.Model = draggedData.Model;

            // Treated as a move when Move is the only allowed effect, or when Move is allowed and
            // the key state is exactly Ctrl alone; e.g. AllowedEffects Copy|Move with Ctrl held
            // clears the source Model. Clearing the Model of a DraggableViewModel makes it remove
            // its original item from the source list.
            if (e.AllowedEffects == DragDropEffects.Move || ((e.AllowedEffects & DragDropEffects.Move) != 0 && e.KeyStates == DragDropKeyStates.ControlKey))
                draggedData.Model = null;
        }

        /// <summary>
        /// Re-running the enter logic on every move keeps Effects and IsCurrentDropTarget current
        /// while the pointer stays over the element.
        /// </summary>
        private static void control_DragOver(object sender, DragEventArgs e)
        {
            control_DragEnter(sender, e);
        }

        /// <summary>
        /// Resets the flag that CheckCanWrapData sets, so it reads false once the pointer has left.
        /// </summary>
        private static void control_DragLeave(object sender, DragEventArgs e)
        {
            SetIsCurrentDropTarget(sender as DependencyObject, false);
        }

        private static void control_DragEnter(object sender, DragEventArgs e)
        {
            // Effects is None when the content cannot wrap the dragged model.
            if (CheckCanWrapData(sender, e))
                e.Effects = GetAllowedDropEffects(sender as DependencyObject);
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Decides whether the dragged "Object" payload can be taken by this element's Content
        /// wrapper and, as a side effect, writes the answer to IsCurrentDropTarget. A payload that
        /// is not an IWrapperViewModel returns false.
        /// </summary>
        private static bool CheckCanWrapData(object sender, DragEventArgs e)
        {
            var control = sender as DependencyObject;
            var wrapper = control.GetValue(ContentControl.ContentProperty) as IWrapperViewModel;
            var draggedData = e.Data.GetData("Object") as IWrapperViewModel;

            if (draggedData != null && wrapper.CanWrapModel(draggedData.Model))
            {
                SetIsCurrentDropTarget(control, true);
                return true;
            }

            SetIsCurrentDropTarget(control, false);
            return false;
            }

        private static void control_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Mirror of SubscribeToContentDropEvent; it also turns AllowDrop off, so the element stops
        /// receiving drag events.
        /// </summary>
        private static void UnsubscribeFromContentDropEvent(object sender)
        {
            var control = sender as FrameworkElement;
            control.AllowDrop = false;
            control.GiveFeedback -= control_GiveFeedback;
            control.DragEnter -= control_DragEnter;
            control.DragLeave -= control_DragLeave;
            control.DragOver -= control_DragOver;
            control.Drop -= control_Drop;
        }

        /// <summary>
        /// Enables the Drag and Drop of objects inside of an itemscontrol.
        /// </summary>
        public static readonly DependencyProperty AllowItemDropProperty =
            DependencyProperty.RegisterAttached(
                "AllowItemDrop",
                typeof(bool),
                typeof(DragAndDrop),
                new UIPropertyMetadata(false, AllowItemDropChanged));

        /// <summary>
        /// Storage slot handed to BindableValue.EnableBoundPropertyChanged together with
        /// ShouldShowDropCuesProperty when item drop is enabled, so
        /// itemsControl_ShouldShowDropCuesChanged is registered against the items control's
        /// inherited ShouldShowDropCues value.
        /// </summary>
        public static readonly DependencyProperty BindableShouldShowDropCuesValueProperty =
            DependencyProperty.RegisterAttached(
                "BindableShouldShowDropCuesValue",
                typeof(BindableValue),
                typeof(DragAndDrop),
                new UIPropertyMetadata(null));

        public static bool GetAllowItemDrop(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowItemDropProperty);
        }

        public static void SetAllowItemDrop(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowItemDropProperty, value);
        }

        public static BindableValue GetBindableShouldShowDropCuesValue(DependencyObject obj)
        {
            return (BindableValue)obj.GetValue(BindableShouldShowDropCuesValueProperty);
        }

        public static void SetBindableShouldShowDropCuesValue(DependencyObject obj, BindableValue value)
        {
            obj.SetValue(BindableShouldShowDropCuesValueProperty, value);
        }


        /// <summary>
        /// Same remove-then-add pattern; the property must be set on an ItemsControl, and false
        /// leaves it with AllowDrop false, no drop handlers and no drop cue callback.
        /// </summary>
        private static void AllowItemDropChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var value = (bool)e.NewValue;
            UnsubscribeFromItemDropEvent(sender);

            if (value)
                SubscribeToItemDropEvent(sender);
        }

        private static void SubscribeToItemDropEvent(object sender)
        {
            var itemsControl = sender as ItemsControl;
            itemsControl.AllowDrop = true;
            itemsControl.DragEnter += itemsControl_DragEnter;
            itemsControl.DragLeave += itemsControl_DragLeave;
            itemsControl.GiveFeedback += itemsControl_GiveFeedback;
            itemsControl.DragOver += itemsControl_DragOver;
            itemsControl.Drop += itemsControl_Drop;
            // Registers itemsControl_ShouldShowDropCuesChanged for this control's
            // ShouldShowDropCues value through the BindableShouldShowDropCuesValue slot;
            // UnsubscribeFromItemDropEvent disables it with the same arguments.
            BindableValue.EnableBoundPropertyChanged(itemsControl, true, ShouldShowDropCuesProperty, BindableShouldShowDropCuesValueProperty, itemsControl_ShouldShowDropCuesChanged);
        }

        /// <summary>
        /// Computes ShowDropCues on the nearest ContentControl ancestor, which passes the value
        /// down to its descendants because the property inherits. The cue is on only when that
        /// ancestor's ShouldShowDropCues is true and the current drag payload fits this control's
        /// list.
        /// </summary>
        private static void itemsControl_ShouldShowDropCuesChanged(object sender, EventArgs e)
        {
            var itemControl = sender as ItemsControl;
            var control = Utilities.FindAncestor(typeof(ContentControl), itemControl);
            if (control == null) return;

            if (!GetShouldShowDropCues(control))
            {
                SetShowDropCues(control, false);
                return;
            }

            // The payload comes from DragWindow's current drag data because this handler gets no
            // drag event data; a DraggableViewModel is replaced by the item it wraps, so the type
            // check sees the real item.
            var draggedData = (DragWindow.DraggedData.GetData("Object") as IWrapperViewModel);
            if (draggedData is DraggableViewModel draggable)
                draggedData = draggable.OriginalItem;

            var list = GetItemList(itemControl);
            SetShowDropCues(control, CheckListSupportsContent(list, draggedData));
        }

        /// <summary>
        /// Inserts the dropped item into the source collection behind this control's
        /// ListCollectionView at the position given by the pointer and the insertion adorner.
        /// </summary>
        private static void itemsControl_Drop(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var draggedData = e.Data.GetData("Object") as IWrapperViewModel;
            var draggable = draggedData as DraggableViewModel;

            // Items dragged from an items control arrive as DraggableViewModel; the wrapped
            // original item is what gets type-checked and inserted.
            if (draggable != null)
                draggedData = draggable.OriginalItem;

            var list = GetItemList(itemsControl);
            if (!CheckListSupportsContent(list, draggedData)) return;

            var targetItemContainer = GetTargetItemContainer(e, itemsControl);
            // Index 0 is used when no target container is found, which happens for an empty list
            // or when the pointer is before the first item.
            int targetIndex = 0;

            if (targetItemContainer != null)
            {
                targetIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(targetItemContainer);

                // The adorner records whether the pointer is in the first or second half of the
                // target; the second half inserts after it. With no adorner the item goes before
                // the target.
                if (insertionAdorner != null && !insertionAdorner.IsInFirstHalf)
                    targetIndex++;
            }

            // Reordering within the same control: removing the original first shifts every later
            // item down by one, so a target after it is decremented. Example: A,B,C,D, drag A (0)
            // to the second half of C gives 3, decremented to 2; after removal B,C,D, inserting at
            // 2 yields B,C,A,D. The insert goes to the view's SourceCollection, which must
            // implement IList.
            if (draggable != null && ReferenceEquals(draggable.SourceList, itemsControl))
            {
                if (draggable.OriginalIndex < targetIndex)
                    targetIndex--;

                list.RemoveAt(draggable.OriginalIndex);
            }
            else
            {
                // A drop from another control or source inserts a clone, so this list does not
                // share the same object with the source.
                draggedData = ListHelpers.Clone(draggedData) as IWrapperViewModel;
            }

            ((IList)list.SourceCollection).Insert(targetIndex, draggedData);
            // Marks the drop as handled so enclosing elements do not process it again.
            e.Handled = true;
        }

        /// <summary>
        /// Finds the item container under the pointer along the panel's orientation, or the nearest
        /// one before it. Containers are visited in index order and ungenerated ones are skipped. A
        /// pointer inside a container returns it, a pointer before a container returns the previous
        /// one (null before the first), and a pointer past all returns the last generated
        /// container. Example: vertical items 20 high, pointer 45 below the first item's top:
        /// offsets 45 and 25 miss, 5 falls in the third item.
        /// </summary>
        private static FrameworkElement GetTargetItemContainer(DragEventArgs e, ItemsControl itemsControl)
        {
            if (itemsControl.Items.Count == 0)
                return null;

            FrameworkElement previousItemContainer= null;

            // Unknown orientation is treated as vertical here, while CreateInsertionAdorner
            // creates no adorner in that case.
            var vertical = Utilities.HasVerticalOrientation(itemsControl) ?? true;

            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (itemContainer == null)
                    continue;
                var pos = e.GetPosition(itemContainer);

                if (vertical)
                {
                    if (pos.Y < itemContainer.ActualHeight)
                    {
                        if (pos.Y > 0)
                            return itemContainer;

                        return previousItemContainer;
                    }
                }
                else
                {
                    if (pos.X < itemContainer.ActualWidth)
                    {
                        if (pos.X > 0)
                            return itemContainer;

                        return previousItemContainer;
                    }
                }

                previousItemContainer = itemContainer;
            }

            return previousItemContainer;
        }

        /// <summary>
        /// Creates the shared adorner on the target container with its half flag from the pointer
        /// position; an existing adorner on the same container is kept and one on any other
        /// container is replaced.
        /// </summary>
        private static void CreateInsertionAdorner(ItemsControl itemsControl, FrameworkElement targetItemContainer, Point clickPosition)
        {
            if (targetItemContainer == null)
                return;

            if (insertionAdorner != null)
            {
                if (insertionAdorner.AdornedElement == targetItemContainer)
                    return;
                else
                    DetachInsertionAdorner();
            }

            var vertical = Utilities.HasVerticalOrientation(itemsControl);
            // With undetermined orientation no adorner is made, so drops then insert before the
            // target.
            if (vertical.HasValue)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(itemsControl);
                insertionAdorner = new InsertionAdorner(vertical.Value, Utilities.IsInFirstHalf(targetItemContainer, clickPosition, vertical.Value), targetItemContainer, layer);
            }
        }

        /// <summary>
        /// Only recomputes the half flag and redraws; the adorner stays on the element it was
        /// created for, even when targetItemContainer is another container.
        /// </summary>
        private static void UpdateInsertionAdorner(FrameworkElement targetItemContainer, Point targetPoint)
        {
            if (insertionAdorner != null)
            {
                insertionAdorner.IsInFirstHalf = Utilities.IsInFirstHalf(targetItemContainer, targetPoint, insertionAdorner.IsSeparatorVertical);
                insertionAdorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Reports Copy for any payload the list accepts, whether it comes from this control or
        /// elsewhere; whether it moves or copies is decided in itemsControl_Drop. Unsupported
        /// payloads get None and leave the adorner as it is.
        /// </summary>
        private static void itemsControl_DragOver(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var list = GetItemList(itemsControl);

            var draggedData = GetDraggedObject(e);

            if (CheckListSupportsContent(list, draggedData))
                e.Effects = DragDropEffects.Copy;
            else
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            var targetItemContainer = GetTargetItemContainer(e, itemsControl);

            if (targetItemContainer != null)
               UpdateInsertionAdorner(targetItemContainer, e.GetPosition((IInputElement)targetItemContainer));
        }

        /// <summary>
        /// Returns the payload to type-check: the original item for a DraggableViewModel, the
        /// wrapper itself otherwise, or null when the payload is not an IWrapperViewModel.
        /// </summary>
        private static IWrapperViewModel GetDraggedObject(DragEventArgs e)
        {
            var draggedData = e.Data.GetData("Object") as IWrapperViewModel;
            if (draggedData is DraggableViewModel draggable)
                draggedData = draggable.OriginalItem;

            return draggedData;
        }

        /// <summary>
        /// Decides whether a wrapper can be inserted into the list's source collection; a null
        /// wrapper or null list yields false.
        /// </summary>
        private static bool CheckListSupportsContent(ListCollectionView list, IWrapperViewModel viewModel)
        {
            if (viewModel == null)
                return false;

            // An IObservableList decides for itself through FilterItem; a null result means the
            // item is rejected.
            if (list?.SourceCollection is IObservableList basisList)
                return basisList.FilterItem(viewModel) != null;

            // Otherwise the element type comes from the first generic type in the collection's
            // class chain, so a non-generic subclass of a generic collection is walked up to its
            // generic base. If there is none, the result is false.
            var sourceType = list?.SourceCollection.GetType();
            while (sourceType != null && !sourceType.IsGenericType)
                sourceType = sourceType.BaseType;

            // Only the first generic argument is checked; for ObservableCollection<T>, the
            // wrapper's runtime type must be assignable to T.
            return sourceType != null && sourceType.GetGenericArguments()[0].IsAssignableFrom(viewModel.GetType());
        }

        /// <summary>
        /// Only a ListCollectionView ItemsSource is supported; any other source gives null, which
        /// makes every support check fail.
        /// </summary>
        private static ListCollectionView GetItemList(ItemsControl itemsControl)
        {
            return itemsControl.ItemsSource as ListCollectionView;
        }

        private static void itemsControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Removes the insertion marker so it does not stay on this control after the pointer
        /// leaves.
        /// </summary>
        private static void itemsControl_DragLeave(object sender, DragEventArgs e)
        {
            DetachInsertionAdorner();
        }

        /// <summary>
        /// Starts with Effects None and creates the insertion adorner only when the payload fits
        /// and a target container exists; DragOver then sets the Copy effect.
        /// </summary>
        private static void itemsControl_DragEnter(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var list = GetItemList(itemsControl);
            var targetItemContainer = GetTargetItemContainer(e, itemsControl);

            var draggedData = GetDraggedObject(e);

            e.Effects = DragDropEffects.None;

            if (CheckListSupportsContent(list, draggedData) && targetItemContainer != null)
            {
                CreateInsertionAdorner(itemsControl, targetItemContainer, e.GetPosition(targetItemContainer));
            }           
        }

        /// <summary>
        /// Mirror of SubscribeToItemDropEvent, including disabling the drop cue callback with the
        /// same arguments.
        /// </summary>
        private static void UnsubscribeFromItemDropEvent(object sender)
        {
            var control = sender as ItemsControl;
            control.AllowDrop = false;
            control.DragEnter -= itemsControl_DragEnter;
            control.DragLeave -= itemsControl_DragLeave;
            control.GiveFeedback -= itemsControl_GiveFeedback;
            control.DragOver -= itemsControl_DragOver;
            control.Drop -= itemsControl_Drop;
            BindableValue.EnableBoundPropertyChanged(control, false, ShouldShowDropCuesProperty, BindableShouldShowDropCuesValueProperty, itemsControl_ShouldShowDropCuesChanged);
        }
    }
}
