/*
 * Spans whose inline content is rebuilt from a data source. CollectionListeningSpan listens to an
 * ObservableList through WeakEventHelpers and, on each collection change, clears its inlines and
 * refills them from the list, either cast to Inline or passed through a converter. BindableSpan
 * binds its InlineDP property, singly or by multibinding, and rebuilds its inlines whenever that
 * value changes. DelegateMultiBindingConverter from the companion text controls combines the
 * multibound values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Data;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.Controls
{
    public class CollectionListeningSpan<TElementType> : Span
    {
        private Func<ObservableList<TElementType>, IEnumerable<Inline>> _Converter;

        public CollectionListeningSpan(ObservableList<TElementType> list,
            Func<ObservableList<TElementType>, IEnumerable<Inline>> converter)
        {
            // The key holds the span at index 0 and the list at index 1, which the static
            // CollectionChanged handler reads back.
            WeakEventHelpers.AddCollectionChangedListener(list, new EventKey(true, new object[] { this, list }), CollectionChanged);
            Converter = converter;
            DoConverstion(list);
        }

        /// <summary>
        /// Every call replaces all inlines, so a one-item change to the list rebuilds the whole
        /// span. Without a converter the elements must already be Inline objects, or the cast
        /// fails.
        /// </summary>
        public void DoConverstion(ObservableList<TElementType> list)
        {
            if (Converter == null)
            {
                Inlines.Clear();
                Inlines.AddRange(list.Cast<Inline>());
            }
            else
            {
                Inlines.Clear();
                Inlines.AddRange(Converter(list).NonNull());
            }
        }
        static void CollectionChanged(object sender, EventKey key, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the list is checked for null before the span is used.
            var o = key.GetValue<CollectionListeningSpan<TElementType>>(0);
            var obj = key.GetValue<ObservableList<TElementType>>(1);
            if (obj != null)
            {
                o.DoConverstion(obj);
            }
        }

        public Func<ObservableList<TElementType>, IEnumerable<Inline>> Converter
        {
            get { return _Converter; }
            set
            {
                _Converter = value;
            }
        }
        
    }

    public class BindableSpan: Span
    {
        public static readonly DependencyProperty InlineDPProperty =
            DependencyProperty.Register("InlineDP", typeof(object), typeof(BindableSpan),
                new UIPropertyMetadata(null, InlineDPChanged));

        /// <summary>
        /// A null Converter shows the value's text as a single run, or nothing for null. A
        /// converter that returns null yields an empty span.
        /// </summary>
        private static void InlineDPChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var o = sender as BindableSpan;
            o.Inlines.Clear();
            if (o.Converter == null)
                o.Inlines.AddRange(new Inline[] { e.NewValue == null ? null : e.NewValue.ToString().ToRun() }.NonNull());
            else
                o.Inlines.AddRange(o.Converter(e.NewValue) ?? Enumerable.Empty<Inline>());
        }

        public object InlineDP
        {
            get { return this.GetValue(InlineDPProperty); }
            set { this.SetValue(InlineDPProperty, value); }
        }

        public Func<object, IEnumerable<Inline>> Converter { get; set; }



        public BindableSpan()
        {
            // By default the bound value is expected to already be a sequence of inlines; any
            // other type converts to null and leaves the span empty.
            Converter = o => o as IEnumerable<Inline>;
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so Converter stays null and
        /// the bound value is shown through ToString as a run.
        /// </summary>
        public BindableSpan(object o, string path)
        {
            SetInlineBinding(o, path);
        }

        public void SetInlineBinding(object o, string path)
        {
            var binding = new Binding();
            binding.Source = o;
            binding.Path = new PropertyPath(path);
            // SetBinding fires InlineDPChanged only if the value changes. The rebuild below also
            // covers a bound value equal to the current one, for example null, where no callback
            // runs.
            this.SetBinding(InlineDPProperty, binding);

            Inlines.Clear();
            if (Converter == null)
                Inlines.AddRange(new Inline[] { InlineDP == null ? null : InlineDP.ToString().ToRun() }.NonNull());
            else
                Inlines.AddRange(Converter(InlineDP) ?? Enumerable.Empty<Inline>());
        }

        /// <summary>
        /// Chaining to the parameterless constructor makes the default converter treat the action's
        /// result as the inline sequence.
        /// </summary>
        public BindableSpan(Func<object[], IEnumerable<Inline>> action, params Pair<object, string>[] bindings)
            : this()
        {
            SetMultibinding(action, bindings);
        }

        /// <summary>
        /// An empty bindings array changes nothing; the span is returned either way for chaining.
        /// </summary>
        public BindableSpan SetMultibinding(Func<object[], IEnumerable<Inline>> action, params Pair<object, string>[] bindings)
        {
            if (bindings.Count() == 0)
                return this;

            var multibinding = new MultiBinding();
            multibinding.Mode = BindingMode.OneWay;
            // Each pair becomes a binding with First as source and Second as path, so the action
            // receives values in pair order.
            multibinding.Bindings.AddRange(
                    bindings.Select(p => new Binding() { Source = p.First, Path = new PropertyPath(p.Second) }).ToArray()
                    );
            multibinding.Converter = new DelegateMultiBindingConverter<IEnumerable<Inline>>() { DelegateConverter = action };
            this.SetBinding(InlineDPProperty, multibinding);

            return this;
        }
    }
}
