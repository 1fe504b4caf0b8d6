/*
 * Serializes WPF flow content by finding, for each object, the first registered serializer whose
 * type the object is an instance of, or a generic content-element serializer otherwise. The
 * serializers fill a TextSerializerContext with HTML and RTF. SerializeForClipboard runs that
 * process and stores three formats on a DataObject: the HTML wrapped in the clipboard header with
 * byte offsets, the RTF text, and plain text when the object has any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using XAMLUtilities.TextSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public static class TextSerialization
    {
        /// <summary>
        /// A list rather than a dictionary, because lookup is by instance-of in registration order,
        /// so the first match wins.
        /// </summary>
        private static List<KeyValuePair<DependencyObjectType, ITextSerializer>> registeredSerializers = new List<KeyValuePair<DependencyObjectType, ITextSerializer>>();
        /// <summary>
        /// Used when no registered type matches the object.
        /// </summary>
        private static ITextSerializer defaultSerializer = new ContentElementSerializer<FrameworkContentElement>();

        public static void RegisterSerializer(Type type, ITextSerializer serializer)
        {
            // New entries go to the end, so a type already covered by an earlier base entry never
            // reaches its own serializer; Italic registered now would still get the Span
            // serializer.
            registeredSerializers.Add(new KeyValuePair<DependencyObjectType, ITextSerializer>(DependencyObjectType.FromSystemType(type), serializer));
        }

        public static void Serialize(DependencyObject obj, TextSerializerContext context)
        {
            ITextSerializer serializer = GetSerializer(obj, context);
            serializer.Serialize(obj, context);
        }

        public static TextSerializerContext Serialize(DependencyObject obj)
        {
            var context = new TextSerializerContext();
            Serialize(obj, context);
            return context;
        }

        public static void SerializeForClipboard(DependencyObject obj, DataObject data)
        {
            var context = Serialize(obj);
            string htmlOutput = context.FinalHtmlOutput;
            // The header offsets are byte positions that count the header itself, and all three
            // start/end pairs share the same values.
            string headerFormat =
                "Version:1.0\r\n" +
                "StartHTML:{0:00000000}\r\n" +
                "EndHTML:{1:00000000}\r\n" +
                "StartFragment:{0:00000000}\r\n" +
                "EndFragment:{1:00000000}\r\n" +
                "StartSelection:{0:00000000}\r\n" +
                "EndSelection:{1:00000000}\r\n";
            // Every offset is zero-padded to eight digits, so the header length is the same for
            // any values; it is 145 characters of ASCII, so 145 bytes.
            int startOffset = string.Format(headerFormat, 0, 0).Length;
            // Offsets count UTF-8 bytes, not characters. For example, 200 bytes of HTML give
            // StartHTML 145 and EndHTML 345.
            int endOffset = startOffset + Encoding.UTF8.GetByteCount(htmlOutput);
            string clipboardOutput = string.Format(headerFormat, startOffset, endOffset) + htmlOutput;
            data.SetText(clipboardOutput, TextDataFormat.Html);
            data.SetText(context.RtfDocument.ToString(), TextDataFormat.Rtf);
            // The element's plain text is placed under the plain-text format.
            string plainText = GetPlainText(obj);
            if (plainText != null)
                data.SetText(plainText, TextDataFormat.Text);
        }

        /// <summary>
        /// Only FlowDocument and TextElement have a content range here; anything else yields null.
        /// </summary>
        private static string GetPlainText(DependencyObject obj)
        {
            var document = obj as FlowDocument;
            if (document != null)
                return new TextRange(document.ContentStart, document.ContentEnd).Text;
            var element = obj as TextElement;
            if (element != null)
                return new TextRange(element.ContentStart, element.ContentEnd).Text;
            return null;
        }

        static TextSerialization()
        {
            // Derived types are listed before their bases, so Bold and Hyperlink come before Span,
            // because the first instance-of match is the one used.
            RegisterSerializer(typeof(FlowDocument), new FlowDocumentTextSerializer());
            RegisterSerializer(typeof(Section), new SectionTextSerializer());
            RegisterSerializer(typeof(Paragraph), new ParagraphTextSerializer());
            RegisterSerializer(typeof(Hyperlink), new HyperlinkTextSerializer());
            RegisterSerializer(typeof(Bold), new BoldTextSerializer());
            RegisterSerializer(typeof(Span), new SpanTextSerializer());
            RegisterSerializer(typeof(Run), new RunTextSerializer());
            RegisterSerializer(typeof(Table), new TableTextSerializer());
            RegisterSerializer(typeof(TableRowGroup), new TableRowGroupTextSerializer());
            RegisterSerializer(typeof(TableRow), new TableRowTextSerializer());
            RegisterSerializer(typeof(TableCell), new TableCellTextSerializer());
        }

        private static ITextSerializer GetSerializer(DependencyObject obj, TextSerializerContext context)
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Value is null,
            // which selects the default serializer.
            return registeredSerializers.FirstOrDefault(p => p.Key.IsInstanceOfType(obj)).Value ?? defaultSerializer;
        }
    }
}
