/*
 * Runs whose text follows bound data. BindableRun<TElementType> binds a typed TextDP property and,
 * whenever it changes, writes Text through an optional converter and a composite format string.
 * The non-generic BindableRun adds multibinding setups whose values are combined by
 * DelegateMultiBindingConverter into a string that then goes through the same TextDP path. The
 * converter is one-way only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.Controls
{
    /// <summary>
    /// Passes the bound values straight to DelegateConverter in binding order; targetType,
    /// parameter and culture are ignored.
    /// </summary>
    public class DelegateMultiBindingConverter<TReturnType> : IMultiValueConverter
    {
        public Func<object[], TReturnType> DelegateConverter { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DelegateConverter(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because conversion back throws, the multibindings here are set to OneWay.
            throw new NotSupportedException();
        }
    }

    public class BindableRun<TElementType> : Run
    {
        public Func<TElementType, string> _Converter;

        public static readonly DependencyProperty TextDPProperty = DependencyProperty.Register("TextDP",
            typeof(TElementType), typeof(BindableRun<TElementType>), new UIPropertyMetadata(default(TElementType), TextDPChanged));

        public TElementType TextDP
        {
            get { return (TElementType)GetValue(TextDPProperty); }
            set { SetValue(TextDPProperty, value); }
        }
        /// <summary>
        /// Writes the raw or converted value with _format applied.
        /// </summary>
        private static void TextDPChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tb = sender as BindableRun<TElementType>;

            if (tb.Converter == null)
                tb.Text = (e.NewValue == null) ? null : string.Format(tb._format, e.NewValue.ToString());
            else
                tb.Text = string.Format(tb._format, tb.Converter((TElementType)e.NewValue));
        }
        /// <summary>
        /// A composite format with one placeholder for the value; for example "{0} kg" with value 5
        /// gives "5 kg".
        /// </summary>
        private string _format;

        public Func<TElementType, string> Converter
        {
            get { return _Converter; }
            // Setting the converter re-renders the current TextDP at once, so it can be swapped
            // after binding.
            set
            {
                _Converter = value;

                if (Converter == null)
                    Text = (TextDP == null) ? null : string.Format(_format, TextDP.ToString());
                else
                    this.Text = string.Format(_format, Converter(TextDP));

            }
        }

        public BindableRun()
        {
            // Only this constructor and the format constructor set _format; with it left null,
            // string.Format throws on the first text update.
            _format = "{0}";
        }

        public BindableRun(object o, string path)
            : this(o, path, "{0}")
        {
        }

        public BindableRun(object o, string path, string format)
        {
            _format = format;

            SetTextBinding(o, path);
        }
        public void SetTextBinding(object o, string path)
        {
            var binding = new Binding();
            binding.Source = o;
            binding.Path = new PropertyPath(path);
            // Binding first triggers TextDPChanged, which writes the formatted text. The block below
            // then rewrites it with _format applied.
            this.SetBinding(TextDPProperty, binding);

            if (Converter == null)
                Text = (TextDP == null) ? null : string.Format(_format, TextDP.ToString());
            else
                this.Text = string.Format(_format, Converter(TextDP));
        }

    }
    public class BindableRun : BindableRun<object>
    {
        public BindableRun()
            : base()
        {
        }
        public BindableRun(object o, string path)
            : base(o, path, "{0}")
        {
        }
        public BindableRun(object o, string path, string format)
            : base(o, path, format)
        {
        }

        /// <summary>
        /// Pairs the single source o with each path in order, so values reach action in path order.
        /// </summary>
        public void SetMultibinding(Func<object[], string> action, object o, params string[] paths)
        {
            SetMultibinding(action, 
                paths.Select(p=> new Pair<object , string > (o,p) ).ToArray());
        }

        public BindableRun SetMultibinding(Func<object[], string> action, params Pair<object, string>[] bindings)
        {
            // Zero bindings leave TextDP as it is.
            if (bindings.Length == 0)
                return this;

            var multibinding = new MultiBinding();
            multibinding.Mode = BindingMode.OneWay;
            multibinding.Bindings.AddRange(
                    bindings.Select(p => new Binding() { Source = p.First, Path = new PropertyPath(p.Second) }).ToArray()
                    );
            multibinding.Converter = new DelegateMultiBindingConverter<string>() { DelegateConverter = action };
            // The action's string becomes TextDP and is then formatted by _format like any other
            // value.
            this.SetBinding(TextDPProperty, multibinding);

            return this;
        }

        /// <summary>
        /// These bindings have no Source, so they resolve against the run's DataContext. The format
        /// getter is called on every conversion, so the format can change at run time; for example
        /// "{0}/{1}" with values 3 and 4 gives "3/4". Unlike the pair overload, an empty path list
        /// still sets a multibinding.
        /// </summary>
        public BindableRun SetMultibinding(Func<string> formatStringGetter, params string[] bindingPaths)
        {
            var multibinding = new MultiBinding();
            multibinding.Mode = BindingMode.OneWay;
            multibinding.Bindings.AddRange(
                    bindingPaths.Select(p=> new Binding(p)).ToArray()
                    );
            multibinding.Converter = new DelegateMultiBindingConverter<string>()
                {
                    DelegateConverter = objs => string.Format(formatStringGetter(), objs)
                };
            this.SetBinding(TextDPProperty, multibinding);

            return this;
        }
    }
}
