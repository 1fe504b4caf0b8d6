/*
 * Base for TextElement serializers: tracks background colours on a shared stack while an element
 * is serialized and skips elements without text.
 */
using System.Windows;
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public abstract class TextElementSerializer<TElementType> : ContentElementSerializer<TElementType> where TElementType : TextElement
    {
        public override void Serialize(TElementType obj, TextSerializerContext context)
        {
            // Pushed before and popped after the base call, so nested serializers can read the
            // nearest background.
            if (obj.Background!=null) context.BackgroundColor.Push(obj.Background);
            base.Serialize(obj, context);
            if (obj.Background!=null) context.BackgroundColor.Pop();
        }

        protected override bool IsEmpty(TElementType obj)
        {
            // An element whose content has no text is skipped entirely, even if it carries
            // formatting.
            return string.IsNullOrEmpty(new TextRange(obj.ContentStart, obj.ContentEnd).Text);
        }
    }
}
