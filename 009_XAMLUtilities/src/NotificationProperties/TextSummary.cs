/*
 * Builds a formatted Inline summary of a model property and ties the summary's lifetime to the
 * objects it was built from. Callers add lines with AddLine or AddSeparatedLine, register every
 * object and collection the text depends on with ListenTo and ListenToCollection, and then call
 * GetSummary once. The resulting SummarySpan subscribes to those sources through weak handlers.
 * The first change from any of them disposes the span, which unsubscribes everything and
 * invalidates the model property on the dispatcher so that its change notification is raised
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Threading;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using System.Collections;
using System.Collections.Specialized;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.NotificationProperties
{
    public class TextSummary : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Span that carries the summary text and owns the subscriptions; its listener lists are
        /// the ones the creating TextSummary filled.
        /// </summary>
        class SummarySpan : Span, IDisposable
        {

            public SummarySpan(INotifyPropertyChanged model, PropertyUpdatePropertyData property, List<INotifyPropertyChanged> things, List<INotifyCollectionChanged> collections)
            {
                Things = things;
                Collections = collections;
                Model = model;
                Property = property;
            }

            public List<INotifyCollectionChanged> Collections { get; private set; }

            public List<INotifyPropertyChanged> Things { get; private set; }
            public INotifyPropertyChanged Model { get; set; }
            public PropertyUpdatePropertyData Property { get; set; }

            /// <summary>
            /// Finalization posts Dispose(false) to the dispatcher thread, which removes the
            /// listeners without invalidating the property.
            /// </summary>
            ~SummarySpan()
            {
                this.Dispatcher.BeginInvoke((Action<bool>)this.Dispose, false);
            }

            public void Dispose()
            {
                Dispose(true);
            }

            public void Dispose(bool disposing)
            {
                if (Things != null)
                {
                    // Locks on the list itself and re-checks it inside the lock, so concurrent
                    // disposals unsubscribe only once. Setting Things to null turns every later
                    // call into a no-op.
                    lock (Things)
                    {
                        if (Things != null)
                        {
                            var eventKey = new EventKey(true, this);
                            foreach (var item in Things)
                            {
                                WeakEventHelpers.RemovePropertyChangedListener(item, eventKey, string.Empty);
                            }
                            foreach (var collection in Collections)
                            {
                                WeakEventHelpers.RemoveCollectionChangedListener(collection, eventKey);
                            }
                            Things = null;
                            // Only an explicit disposal invalidates the property, and it does so
                            // by posting to the dispatcher at Send priority.
                            if (disposing)
                            {
                                // Invalidate the property since we are being disposed
                                Dispatcher.BeginInvoke(new Action(() => Property.InvalidateProperty(Model.GetDataSource())), DispatcherPriority.Send);
                            }
                        }
                    }
                }
            }

            static EventListenerHandler<PropertyChangedEventArgs> DisposeHandler(SummarySpan span)
            {
                // The handler reaches the span only through a WeakReference, so the subscription
                // does not keep the span alive and the finalizer can still run.
                var weak = new WeakReference(span);
                return (object a, EventKey b, PropertyChangedEventArgs c) =>
                {
                    var temp = (weak.Target as SummarySpan);
                    if (temp != null)
                    {
                        temp.Dispose();
                    }
                };
            }

            /// <summary>
            /// Subscribes to every registered object and collection, then returns the span itself
            /// as the Inline.
            /// </summary>
            internal Inline Start()
            {
                foreach (var item in Things)
                {
                    WeakEventHelpers.AddPropertyChangedListener(item, new EventKey(true, this), string.Empty, DisposeHandler(this));
                }
                foreach (var collection in Collections)
                {
                    WeakEventHelpers.AddCollectionChangedListener(collection, new EventKey(true, this), DisposeCollectionHandler(this));
                }
                return this;
            }

            private EventListenerHandler<NotifyCollectionChangedEventArgs> DisposeCollectionHandler(SummarySpan summarySpan)
            {
                var weak = new WeakReference(summarySpan);
                return (object a, EventKey b, NotifyCollectionChangedEventArgs c) =>
                {
                    var temp = (weak.Target as SummarySpan);
                    if (temp != null)
                    {
                        temp.Dispose();
                    }
                };
            }
        }

        readonly List<Inline> lines = new List<Inline>();
        readonly List<INotifyCollectionChanged> collections = new List<INotifyCollectionChanged>();
        List<INotifyPropertyChanged> thingsToListenTo = new List<INotifyPropertyChanged>();

        public TextSummary(INotifyPropertyChanged model, string propertyName)
        {
            Model = model;
            // Resolved by the model's runtime type; this is null if that type has no such instance
            // property.
            Property = PropertyUpdateData.GetPropertyUpdateData(model.GetType(), propertyName);
        }

        public INotifyPropertyChanged Model { get; set; }

        public PropertyUpdatePropertyData Property { get; set; }

        public Inline AddSeparatedLine(params Inline[] inlines)
        {
            return AddSeparatedLine("; ", inlines);

        }
        public Inline AddSeparatedLine(string separator, params Inline[] inlines)
        {
            var result = FormattingHelpers.JoinEntries(() => StringHelpers.ToRun(separator), inlines);
            AddLine(result);
            return result;
        }
        public Inline AddSeparatedLine(string header, string separator, params Inline[] inlines)
        {
            var result = FormattingHelpers.JoinEntries(() => StringHelpers.ToRun(separator), inlines);
            // Returns the joined entries without the header, while the line stored for the summary
            // includes the header.
            AddLine(FormattingHelpers.Header(header, result));
            return result;
        }

        public void AddLine(Inline inline)
        {
            lines.Add(inline);
        }

        public void ListenTo(INotifyPropertyChanged item)
        {
            thingsToListenTo.Add(item);

            // Objects exposing IObjectReference are followed to their referenced object, which is
            // watched as well, recursively.
            var itemReference = item as IObjectReference;
            if (itemReference != null)
            {
                var reference = (itemReference.ReferencedObject as INotifyPropertyChanged);
                if (reference != null)
                {
                    ListenTo(reference);
                }
            }
        }

        public void ListenToCollection(INotifyCollectionChanged collection)
        {
            collections.Add(collection);
            // The collection must also be IEnumerable. The INotifyPropertyChanged items it holds
            // now are watched and items added later are not, but the collection's own change event
            // still disposes the span.
            var coll = (collection as IEnumerable);
            foreach (var item in coll.OfType<INotifyPropertyChanged>())
            {
                ListenTo(item);
            }
        }

        public Inline GetSummary()
        {
            var result = FormattingHelpers.JoinLines(lines.ToArray());
            var span = new SummarySpan(Model, Property, thingsToListenTo, collections);
            if (result != null)
            {
                span.Inlines.Add(result);
            }
            // Clears the object list, so any later call to ListenTo or GetSummary fails; one
            // TextSummary yields one summary.
            thingsToListenTo = null;
            return span.Start();
        }

    }
}
