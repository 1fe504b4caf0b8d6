using System.Collections.Generic;
using System.Windows;
using XAMLUtilities.TextSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public partial class ContentElementSerializer<TElementType>
    {
        /// <summary>
        /// The element's local values that have a registered attribute handler, keyed by that
        /// handler with the property as value, followed by the serializer's extra properties.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<ITextAttributeHandler, object>> GetSerializableProperties(TElementType obj, TextSerializerContext context)
        {
            foreach (var entry in GetLocalValues(obj))
            {
                var handler = TextAttributeMapping.GetTextAttributeHandler(entry.Property);
                if (handler != null)
                    yield return new KeyValuePair<ITextAttributeHandler, object>(handler, entry.Property);
            }
            foreach (var property in GetExtraProperties(context))
                yield return property;
        }
    }
}
