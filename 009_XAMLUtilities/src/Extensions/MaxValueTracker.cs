/*
 * Keeps a running maximum of one dependency property across every element a tracker is attached
 * to, and feeds that maximum back into another property of those elements. Attaching a tracker
 * does two things: it subscribes to changes of MonitorProperty on the element, and it binds the
 * element's BindingProperty to the tracker's MaxValue. Each change then calls ValueChanged, which
 * raises MaxValue when the new value is larger. Because of this, elements that share one tracker
 * all receive the largest value seen. MonitorProperty and BindingProperty are read at attach time,
 * so they must be set first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace XAMLUtilities.Extensions
{
	public class MaxValueTracker : DependencyObject
	{
		/// <summary>
		/// Only grows: it starts at 0 and never decreases, even when the monitored values shrink.
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register ("MaxValue", typeof(double), typeof(MaxValueTracker), new UIPropertyMetadata(0.0));
		public double MaxValue
		{
			get { return (double)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}
		
		public static readonly DependencyProperty MonitorPropertyProperty = DependencyProperty.Register ("MonitorProperty", typeof(DependencyProperty), typeof(MaxValueTracker), new UIPropertyMetadata(null));
		public DependencyProperty MonitorProperty
		{
			get { return (DependencyProperty)GetValue(MonitorPropertyProperty); }
			set { SetValue(MonitorPropertyProperty, value); }
		}
		
		public static readonly DependencyProperty BindingPropertyProperty = DependencyProperty.Register ("BindingProperty", typeof(DependencyProperty), typeof(MaxValueTracker), new UIPropertyMetadata(null));
		public DependencyProperty BindingProperty
		{
			get { return (DependencyProperty)GetValue(BindingPropertyProperty); }
			set { SetValue(BindingPropertyProperty, value); }
		}
		

		
		public static readonly DependencyProperty MaxValueTrackerProperty = 
       		DependencyProperty.RegisterAttached("MaxValueTracker", typeof(MaxValueTracker), typeof(MaxValueTracker),
        		new UIPropertyMetadata(null, MaxValueTrackerChanged));
		public static MaxValueTracker GetMaxValueTracker(DependencyObject obj)
		{
			return (MaxValueTracker)obj.GetValue(MaxValueTrackerProperty);
		}

		public static void SetMaxValueTracker(DependencyObject obj, MaxValueTracker value)
		{
			obj.SetValue(MaxValueTrackerProperty, value);
		}

		private static void MaxValueTrackerChanged (object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldTracker = e.OldValue as MaxValueTracker;
			var newTracker = e.NewValue as MaxValueTracker;
			var control = sender as FrameworkElement;
			
			if (newTracker != null)
			{
				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty (newTracker.MonitorProperty, control.DependencyObjectType.SystemType);
				dpd.AddValueChanged (control, ValueChanged);
				
				// The binding's source is the tracker itself, so every element using it follows
				// the same MaxValue.
				control.SetBinding (newTracker.BindingProperty, new Binding ("MaxValue"){Source = newTracker});
				
				// Takes in the element's current value at once instead of waiting for its first
				// change.
				ValueChanged (control, EventArgs.Empty);
			}
			
			if (oldTracker != null)
			{
				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty (oldTracker.MonitorProperty, control.DependencyObjectType.SystemType);
				dpd.RemoveValueChanged (control, ValueChanged);
			}
		}
		
		private static void ValueChanged (object sender, EventArgs e)
		{
			var control = sender as DependencyObject;
			var tracker = GetMaxValueTracker (control);
			
			double value = Convert.ToDouble (control.GetValue (tracker.MonitorProperty));
			
			// Zero values are skipped. For example, values 40, 0, 25, 60 give MaxValue 40, 40, 40,
			// 60.
			if (value != 0)
			{
				tracker.MaxValue = Math.Max (Convert.ToDouble (tracker.MaxValue), value);
			}
		}
	}
}
