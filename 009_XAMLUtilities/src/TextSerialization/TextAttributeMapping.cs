/*
 * Maps WPF dependency properties to handlers that turn a property value into HTML attributes, CSS
 * style entries and, optionally, RTF items. Each handler works in two steps. ApplyValue records an
 * RTF item at the context's current insertion point and returns an aggregate item for one value.
 * ApplyFinalValue then receives a collection of such items and writes them to the context's Body
 * writer. The static constructor registers the built-in mappings before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using XAMLUtilities.TextSerialization.Interfaces;
using System.Windows.Markup;

namespace XAMLUtilities.TextSerialization
{
    public static class TextAttributeMapping
    {
        /// <summary>
        /// At most one handler per property, since Dictionary.Add rejects duplicate keys.
        /// </summary>
        private static Dictionary<DependencyProperty, ITextAttributeHandler> propertyToAttributeMappings = new Dictionary<DependencyProperty, ITextAttributeHandler>();

        public static void RegisterPropertyToAttributeMapping(DependencyProperty property, ITextAttributeHandler handler)
        {
            // Registering a property that is already mapped, including those set up in the static
            // constructor, throws ArgumentException.
            propertyToAttributeMappings.Add(property, handler);
        }

        public static ITextAttributeHandler GetTextAttributeHandler(DependencyProperty property)
        {
            ITextAttributeHandler ret;
            // Unmapped properties leave ret at its default, so callers get null.
            propertyToAttributeMappings.TryGetValue(property, out ret);
            return ret;
        }

        static TextAttributeMapping()
        {
            RegisterPropertyToAttributeMapping(Table.CellSpacingProperty, new SimpleTextAttributeHandler("cellspacing"));
            RegisterPropertyToAttributeMapping(Hyperlink.NavigateUriProperty, new SimpleTextAttributeHandler("href"));
            RegisterPropertyToAttributeMapping(TextElement.FontSizeProperty, new CssAttributeHandler("font-size")
                { RtfItemFactory = (context, value) => new RtfSerialization.RtfChangeFontSize((double)value) });
            RegisterPropertyToAttributeMapping(TextElement.BackgroundProperty, new CssBrushAttributeHandler("background-color") 
                { RtfItemFactory = (context, value) => new RtfSerialization.RtfChangeBackgroundColor((Brush)value) });
            RegisterPropertyToAttributeMapping(TextElement.FontWeightProperty, new CssAttributeHandler("font-weight"));
            RegisterPropertyToAttributeMapping(TextElement.ForegroundProperty, new CssBrushAttributeHandler("color") 
                { RtfItemFactory = (context, value) => new RtfSerialization.RtfChangeFontColor((Brush)value) });
            RegisterPropertyToAttributeMapping(Block.TextAlignmentProperty, new CssAttributeHandler("text-align"));
            RegisterPropertyToAttributeMapping(Block.PaddingProperty, new CssThicknessAttributeHandler("padding"));
            RegisterPropertyToAttributeMapping(TextElement.FontFamilyProperty, new CssFontFamilyAttributeHandler("font-family"));
        }
    }

    /// <summary>
    /// Typed base for attribute handlers, where TContextType is the per-value item produced by
    /// AggregateValue and consumed in bulk by ApplyFinalValue.
    /// </summary>
    public abstract class BaseTextAttributeHandler<TContextType> : ITextAttributeHandler
    {
        public abstract TextAttributeType AttributeType { get; }
        protected abstract TContextType AggregateValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value);
        public abstract void ApplyFinalValue(DependencyObject targetObject, TextSerializerContext context, IEnumerable<TContextType> attributeContext);

        /// <summary>
        /// Optional: when null, the handler produces no RTF output and only contributes to HTML.
        /// </summary>
        public Func<TextSerializerContext, object, RtfSerialization.RtfItem> RtfItemFactory { get; set; }

        public TContextType ApplyValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value)
        {
            if (RtfItemFactory != null)
            {
                // The RTF item is added before aggregation, so RTF items follow the order in which
                // values are applied.
                context.RtfInsertionPoint.Items.Add(RtfItemFactory(context, value));
            }
            return AggregateValue(targetObject, context, property, value);
        }

        object ITextAttributeHandler.ApplyValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value)
        {
            return ApplyValue(targetObject, context, property, value);
        }

        void ITextAttributeHandler.ApplyFinalValue(DependencyObject targetObject, TextSerializerContext context, System.Collections.IEnumerable attributeContext)
        {
            // Cast throws InvalidCastException if the collection holds items of another type, for
            // example items produced by a different handler.
            ApplyFinalValue(targetObject, context, attributeContext.Cast<TContextType>());
        }
    }

    public class SimpleTextAttributeHandler : BaseTextAttributeHandler<KeyValuePair<string, string>>
    {
        public SimpleTextAttributeHandler(string attributeName)
        {
            AttributeName = attributeName;
        }

        public override TextAttributeType AttributeType
        {
            get { return TextAttributeType.Simple; }
        }

        public string AttributeName { get; set; }

        protected override KeyValuePair<string, string> AggregateValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value)
        {
            // The value is turned into text with ToString, so a null value throws
            // NullReferenceException.
            return new KeyValuePair<string, string>(AttributeName, value.ToString());
        }

        public override void ApplyFinalValue(DependencyObject targetObject, TextSerializerContext context, IEnumerable<KeyValuePair<string, string>> attributeContext)
        {
            foreach(var pair in attributeContext)
            {
                // Each pair becomes its own attribute on the element currently open in Body.
                context.Body.WriteAttributeString(pair.Key, pair.Value);
            }
        }
    }

    public class CssAttributeHandler : BaseTextAttributeHandler<KeyValuePair<string, string>>
    {
        public CssAttributeHandler(string attributeName)
        {
            AttributeName = attributeName;
        }

        public override TextAttributeType AttributeType
        {
            get { return TextAttributeType.Css; }
        }

        public string AttributeName { get; set; }

        protected override KeyValuePair<string, string> AggregateValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value)
        {
            return new KeyValuePair<string, string>(AttributeName, ValueToString(value));
        }

        protected virtual string ValueToString(object value)
        {
            return value.ToString();
        }

        public override void ApplyFinalValue(DependencyObject targetObject, TextSerializerContext context, IEnumerable<KeyValuePair<string, string>> attributeContext)
        {
            // All entries are merged into one style attribute without separators between them. For
            // example, ("font-size","12") and ("text-align","Center") give "font-size:
            // 12;text-align: Center;".
            context.Body.WriteAttributeString("style", string.Join("", attributeContext.Select(pair => GetCssContent(pair)).ToArray()));
        }

        public static string GetCssContent(KeyValuePair<string, string> pair)
        {
            return $"{pair.Key}: {pair.Value};";
        }
    }

    public class CssBrushAttributeHandler : CssAttributeHandler
    {
        public CssBrushAttributeHandler(string attributeName) : base(attributeName)
        {
        }

        /// <summary>
        /// Only solid brushes have a CSS form here; any other brush returns null, which
        /// interpolation renders as an empty value, such as "color: ;".
        /// </summary>
        protected override string ValueToString(object value)
        {
            var sb = value as SolidColorBrush;
            if(sb != null)
            {
                // Color.ToString gives #AARRGGBB, and Substring(3) drops "#AA", so #FF112233
                // becomes "#112233" and alpha is discarded.
                return "#" + sb.Color.ToString().Substring(3);
            }
            return null;
        }
    }

    public class CssThicknessAttributeHandler : CssAttributeHandler
    {
        public CssThicknessAttributeHandler(string attributeName) : base(attributeName)
        {
        }

        protected override string ValueToString(object value)
        {
            // Unboxing requires the value to be a Thickness; InvariantCulture keeps fractions as,
            // for example, 1.5px regardless of the current culture.
            var t = (Thickness)value;
            // Thickness is written in top, right, bottom, left order separated by spaces, e.g.
            // 1px 2px 3px 4px for Top 1, Right 2, Bottom 3, Left 4.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}px {1}px {2}px {3}px", t.Top, t.Right, t.Bottom, t.Left);
        }
    }

    public class CssFontFamilyAttributeHandler : CssAttributeHandler
    {
        public CssFontFamilyAttributeHandler(string attributeName) : base(attributeName)
        {
        }

        protected override string ValueToString(object value)
        {
            var str = value.ToString();
            // Every "./#" occurrence is removed, so "./#Segoe UI" becomes "Segoe UI".
            return str.Replace("./#", "");
        }
    }
}
