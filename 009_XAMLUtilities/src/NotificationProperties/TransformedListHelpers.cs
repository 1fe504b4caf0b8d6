/*
 * Extension methods that build TransformedList views over observable lists. They resolve ID lists
 * to elements, produce document Blocks for summaries and views, and wrap elements in view models
 * whose Model maps back to the source element. The view-model builders attach each wrapper to an
 * owner and to its parent list when it enters the transformed list, and listen for changes to its
 * Model property. When the wrapper leaves, the owner and parent list are cleared and the listener
 * is removed; the caller's add callback is not reversed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.UIHelpers.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.NotificationProperties
{
    public static class TransformedListHelpers
    {
        public static TransformedList<TElementType> Transform<TElementType>(this IObservableList list, Func<object, TElementType> transform, Func<TElementType, object> untransform)
        {
            return new TransformedList<TElementType>(list, transform, untransform, null, null);
        }

        public static TransformedList<TElementType> Transform<TElementType>(this IObservableList list, Func<object, TElementType> transform, Func<TElementType, object> untransform, Action<TransformedList<TElementType>, TElementType> add, Action<TransformedList<TElementType>, TElementType> remove)
        {
            return new TransformedList<TElementType>(list, transform, untransform, add, remove);
        }

        public static TransformedList<TElementType> FindByID<TElementType>(this ObservableList<String> idList, IEnumerable<TElementType> elementStore)
            where TElementType : IDataItem
        {
            // IDs are resolved through FindByID on the store. Untransform returns element.ID, so
            // an element added to the transformed list adds its ID to idList.
            return idList.Transform(o => elementStore.FindByID((string)o), element => element.ID);
        }

        public static Block GetSummaryBlock(this IObservableList list, UIHelpers.Interfaces.SummaryOptions options)
        {
            Section block = new Section { DataContext = list };
            // Writing back maps a block to its DataContext, so block-list edits reach the source
            // as whatever each block's DataContext holds.
            block.SetBlockContents(list.Transform<Block>(o => ((ICreateSummary)o).GetSummaryBlock(options), b => b.DataContext));

            return block;
        }

        public static Block GetView(this IObservableList list, Func<object, Block> transform)
        {
            Section block = new Section();
            block.SetBlockContents(list.Transform<Block>(o =>
                {
                    var viewItem = transform(o);
                    if (viewItem != null)
                        viewItem.SetValue(Block.DataContextProperty, o);
                    return viewItem;
                },
                    o => o.GetValue(Block.DataContextProperty)));
            // The section's visibility is tied to the list's Count property through BindIsVisible.
            block.BindIsVisible((INotifyPropertyChanged)list, "Count");

            return block;
        }

        public static TransformedList<TElementType> GetViewModel<TElementType>(this IObservableList list, object owner)
            where TElementType : IWrapperViewModel
        {
            return list.GetViewModel<TElementType>(owner, a => { });
        }

        public static TransformedList<TElementType> GetViewModel<TElementType>(this IObservableList list, object owner, Action<TElementType> add)
            where TElementType : IWrapperViewModel
        {
            // Default creation calls the TElementType constructor that takes the source element as
            // its only argument.
            return list.GetViewModel<TElementType>(owner, sourceElement => (TElementType)Activator.CreateInstance(typeof(TElementType), sourceElement), add);
        }

        public static TransformedList<TElementType> GetViewModel<TElementType>(this IObservableList list, object owner, Func<object, TElementType> create)
            where TElementType : IWrapperViewModel
        {
            return list.GetViewModel<TElementType>(owner, create, a => { });
        }

        public static TransformedList<TElementType> GetViewModel<TElementType>(this IObservableList list, object owner, Func<object, TElementType> create, Action<TElementType> add)
            where TElementType : IWrapperViewModel
        {
            // One key object per call, so the EventKey used to remove a wrapper's listener is
            // built from the same transformed list and key as the one used to add it.
            object listenerKey = new object();
            var outputList = list.Transform<TElementType>(create,
                element => element.Model,

                (transformedList, model) =>
                {
                    var listedModel = model as IListedObject;
                    if (listedModel != null)
                        listedModel.ParentList = transformedList;

                    // Owner and ParentList are set and the listener added before add runs, so the
                    // caller's callback sees an attached wrapper.
                    model.Owner = owner;
                    WeakEventHelpers.AddPropertyChangedListener((INotifyPropertyChanged)model, new EventKey(true, transformedList, listenerKey), "Model", GetModelViewItemModelChangedListener<TElementType>());

                    add(model);
                },

                (transformedList, model) =>
                {
                    model.Owner = null;
                    var listedModel = model as IListedObject;
                    if (listedModel != null)
                        listedModel.ParentList = null;
                    WeakEventHelpers.RemovePropertyChangedListener((INotifyPropertyChanged)model, new EventKey(true, transformedList, listenerKey), "Model");
                }
                );

            return outputList;
        }

        private static EventListenerHandler<System.ComponentModel.PropertyChangedEventArgs> GetModelViewItemModelChangedListener<TElementType>() where TElementType : IWrapperViewModel
        {
            return (sender, key, e) =>
            {
                TransformedList<TElementType> outputList = key.GetValue<TransformedList<TElementType>>(0);
                // A Model change on a wrapper, outside a replay between the lists, calls
                // RefreshItem on that list for the wrapper. The IsUpdating check keeps changes
                // made during a replay from triggering it.
                if (!outputList.IsUpdating)
                    key.GetValue<IObservableList>(0).RefreshItem(sender);
            };
        }
    }
}
