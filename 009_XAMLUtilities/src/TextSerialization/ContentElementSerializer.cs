/*
 * Writes a FrameworkContentElement as an XML element into context.Body, opening an RTF group
 * alongside each tag, and serves as the base that every per-type serializer here extends.
 * Serialize gathers properties, skips empty elements, decides whether a tag is needed, applies
 * attribute handlers and the style class, then calls SerializeBody. Subclasses steer it through
 * the virtual members.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using XAMLUtilities.TextSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public partial class ContentElementSerializer<TElementType> : BaseTextSerializer<TElementType> where TElementType : FrameworkContentElement
    {
        private static IEnumerable<LocalValueEntry> GetLocalValues(TElementType element)
        {
            LocalValueEnumerator enumerator = element.GetLocalValueEnumerator();

            while(enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }
        protected virtual bool IsEmpty(TElementType obj) { return false; }
        /// <summary>
        /// A tag is needed when there is no logical parent or the parent is not of the element's
        /// type; a Span with no properties inside a Bold gets none, while a Bold inside a Span
        /// does.
        /// </summary>
        protected virtual bool CheckRequireTag(TElementType obj) 
        { 
            var parent = LogicalTreeHelper.GetParent(obj);
            return parent == null || !obj.GetType().IsAssignableFrom(parent.GetType());
        }

        public override void Serialize(TElementType obj, TextSerializerContext context)
        {
            IEnumerable<KeyValuePair<ITextAttributeHandler, object>> properties = GetSerializableProperties(obj, context);

            // Empty elements write neither a tag nor an RTF group.
            if (IsEmpty(obj)) return;

            // Any property forces a tag so its attributes have an element to sit on; a null tag
            // writes the body straight into the parent.
            string requiredTag = (properties.Any() || CheckRequireTag(obj)) ? GetTagName(obj, context) : null;

            if (requiredTag != null)
            {
                context.Body.WriteStartElement(GetTagName(obj, context));
                context.PushRtfGroup();
            }

            SerializeAttributes(obj, context, properties);

            SerializeStyle(obj, context);

            // Empty text ends the start tag, so attributes and the class must be written before
            // this call.
            context.Body.WriteString("");

            SerializeBody(obj, context);

            if (requiredTag != null)
            {
                context.Body.WriteEndElement();
                // Closes the RTF group opened above, under the same condition.
                context.RtfInsertionStack.Pop();
            }
        }

        private void SerializeStyle(TElementType obj, TextSerializerContext context)
        {
            var style = obj.GetValue(FrameworkElement.StyleProperty) as Style;
            if (style != null)
            {
                var styleReference = context.GetStyleReference(style);
                if (styleReference != null)
                {
                    context.Body.WriteAttributeString("class", styleReference);
                }
            }
        }

        protected virtual void SerializeBody(TElementType obj, TextSerializerContext context)
        { }

        protected virtual IEnumerable<KeyValuePair<ITextAttributeHandler, object>> GetExtraProperties(TextSerializerContext context)
        {
            yield break;
        }

        private void SerializeAttributes(TElementType obj, TextSerializerContext context, IEnumerable<KeyValuePair<ITextAttributeHandler, object>> properties)
        {
            // Duplicate pairs are dropped; a DependencyProperty value is replaced by the element's
            // current value of it and passed through ApplyValue, and the results are grouped by
            // AttributeType.
            var groups = from data in properties.Distinct()
                         let dependencyProperty = data.Value as DependencyProperty
                         let interimValue = data.Key.ApplyValue(obj, context, dependencyProperty,
                                                                       dependencyProperty != null ? obj.GetValue(dependencyProperty) : data.Value)
                         group new { data, interimValue } by data.Key.AttributeType into g
                         select g;

            foreach (var group in groups)
            {
                // One ApplyFinalValue call per attribute type receives all of that group's interim
                // values.
                ITextAttributeHandler handler = group.First().data.Key;
                handler.ApplyFinalValue(obj, context, from o in @group
                                                      select o.interimValue);
            }
        }

        protected virtual string GetTagName(TElementType obj, TextSerializerContext context) 
        { 
            return obj.DependencyObjectType.Name; 
        }
    }
}
