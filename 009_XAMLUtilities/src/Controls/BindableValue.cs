/*
 * Binds its own Value property to a dependency property of a source object and turns every change
 * of that value into a plain EventHandler call whose sender is the source. FromProperty builds one
 * helper and its binding, while EnableBoundPropertyChanged keeps at most one helper per owner by
 * storing it in a second dependency property of that owner. Turning the feature on again reuses
 * the stored helper, and turning it off removes its binding and clears the stored reference.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace XAMLUtilities.Controls
{
    public class BindableValue : DependencyObject
    {
        /// <summary>
        /// The object passed in becomes the sender reported to ValueChanged handlers, instead of
        /// the helper itself.
        /// </summary>
        public BindableValue(DependencyObject realSender)
        {
            RealSender = realSender;
        }

        public DependencyObject RealSender { get; set; }

        /// <summary>
        /// The metadata starts Value at null, so the first bound value that is not null counts as a
        /// change and fires OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object),
            typeof(BindableValue), new UIPropertyMetadata(null, OnValueChanged));

        private EventHandler _valueChanged;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when Value actually changes, so rebinding to an equal value raises
        /// nothing.
        /// </summary>
        private static void OnValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var o = sender as BindableValue;
            if (o._valueChanged != null)
                o._valueChanged(o.RealSender, EventArgs.Empty);
        }

        /// <summary>
        /// The handler is attached before SetBinding, so the source's current value, if not null,
        /// already raises valueChanged once during this call.
        /// </summary>
        public static BindableValue FromProperty(DependencyObject source, DependencyProperty property, EventHandler valueChanged)
        {
            BindableValue bv = new BindableValue(source);
            bv._valueChanged += valueChanged;
            var binding = new Binding
            {
                Path = new PropertyPath(property),
                Source = source,
            };

            BindingOperations.SetBinding(bv, ValueProperty, binding);
            return bv;
        }

        /// <summary>
        /// valueProperty must be a property on owner able to hold a BindableValue, because the
        /// helper is kept there between calls. For example, two calls with isEnabled true create
        /// one helper and one binding, and a later call with false clears both.
        /// </summary>
        public static void EnableBoundPropertyChanged(
            DependencyObject owner, bool isEnabled,
            DependencyProperty property,
            DependencyProperty valueProperty,
            EventHandler valueChanged)
        {
            var valueHelper = owner.GetValue(valueProperty) as BindableValue;

            if (isEnabled)
            {
                if (valueHelper == null)
                {
                    valueHelper = FromProperty(owner, property, valueChanged);
                    owner.SetValue(valueProperty, valueHelper);
                }
            }
            else
            {
                if (valueHelper != null)
                {
                    // Only the binding is removed; the discarded helper still holds its handler
                    // list.
                    valueHelper.Clear();
                    owner.SetValue(valueProperty, null);
                }
            }
        }

        /// <summary>
        /// Shares the delegate list that FromProperty fills, so handlers added here and there fire
        /// together.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }

        public void Clear()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
