/*
 * Keeps the largest value of one dependency property across every element sharing a tracker, and
 * pushes that maximum back to those elements through a binding. Attaching the tracker does three
 * things: it subscribes to MonitorProperty changes on the element, binds BindingProperty to
 * MaxValue, and folds in the current value. Each later change runs ValueChanged, which only ever
 * raises MaxValue.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;

namespace DataBinding
{
    public class MaxValueTracker : DependencyObject
    {
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(MaxValueTracker),
            new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty MonitorPropertyProperty = DependencyProperty.Register("MonitorProperty", typeof(DependencyProperty), typeof(MaxValueTracker),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty BindingPropertyProperty = DependencyProperty.Register("BindingProperty", typeof(DependencyProperty), typeof(MaxValueTracker),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty MaxValueTrackerProperty = DependencyProperty.RegisterAttached("MaxValueTracker", typeof(MaxValueTracker), typeof(MaxValueTracker),
            new UIPropertyMetadata(null, MaxValueTrackerChanged));

        public MaxValueTracker() { }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// MonitorProperty and BindingProperty are read when the tracker is attached, so both must
        /// be set before that.
        /// </summary>
        public DependencyProperty MonitorProperty
        {
            get { return (DependencyProperty)GetValue(MonitorPropertyProperty); }
            set { SetValue(MonitorPropertyProperty, value); }
        }

        public DependencyProperty BindingProperty
        {
            get { return (DependencyProperty)GetValue(BindingPropertyProperty); }
            set { SetValue(BindingPropertyProperty, value); }
        }

        public static MaxValueTracker GetMaxValueTracker(DependencyObject obj)
        {
            return (MaxValueTracker)obj.GetValue(MaxValueTrackerProperty);
        }

        public static void SetMaxValueTracker(DependencyObject obj, MaxValueTracker value)
        {
            obj.SetValue(MaxValueTrackerProperty, value);
        }

        private static void MaxValueTrackerChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MaxValueTracker oldTracker = e.OldValue as MaxValueTracker;
            MaxValueTracker tracker = e.NewValue as MaxValueTracker;

            FrameworkElement el = sender as FrameworkElement;

            if (tracker != null)
            {
                // The sender is expected to be a FrameworkElement. The descriptor is looked up for
                // the element's concrete type, so AddValueChanged reports MonitorProperty changes
                // on that element.
                DependencyPropertyDescriptor pd = DependencyPropertyDescriptor.FromProperty(tracker.MonitorProperty, el.DependencyObjectType.SystemType);
                pd.AddValueChanged(el, ValueChanged);

                // bind the appropriate property on the element to the MaxValue property of the tracker
                el.SetBinding(tracker.BindingProperty, new Binding("MaxValue") { Source = tracker });

                // recompute the value when the tracker is changed - the binding doesn't actually update immediately
                ValueChanged(el, EventArgs.Empty);
            }

            // The old tracker's handler is removed so that this element's changes stop feeding it
            // after it moves to another tracker.
            if (oldTracker != null)
            {
                DependencyPropertyDescriptor pd = DependencyPropertyDescriptor.FromProperty(oldTracker.MonitorProperty, el.DependencyObjectType.SystemType);
                pd.RemoveValueChanged(el, ValueChanged);
            }
        }

        static void ValueChanged(object sender, EventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            MaxValueTracker tracker = GetMaxValueTracker(obj);
            double val = Convert.ToDouble(obj.GetValue(tracker.MonitorProperty));

            // Zero is ignored and MaxValue never decreases. Widths of 40, 75 and 60 reported in
            // any order leave MaxValue at 75, and a later shrink to 50 keeps it at 75.
            if (val != 0)
            {
                tracker.MaxValue = Math.Max(tracker.MaxValue, val);
            }
        }
    }
}
