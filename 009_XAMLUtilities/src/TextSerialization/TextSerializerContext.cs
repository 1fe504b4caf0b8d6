/*
 * Holds the output state of one text serialization pass. Serializers write HTML elements through
 * Body into an XDocument whose root is HTML containing BODY, and FinalHtmlOutput renders that
 * document as text. RTF output goes into RtfDocument through a stack of destinations whose top,
 * RtfInsertionPoint, receives new items. PushRtfGroup nests a new RTF group at the current point.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.IO;
using XAMLUtilities.RtfSerialization.Interfaces;
using XAMLUtilities.RtfSerialization;

namespace XAMLUtilities.TextSerialization
{
    public class TextSerializerContext
    {
        public TextSerializerContext()
        {
            StyleWriter = new StringWriter();
            BackgroundColor = new Stack<Brush>();
            InitializeHtml();
            InitializeRtf();
        }

        private void InitializeRtf()
        {
            RtfDocument = new RtfDocument();
            RtfInsertionStack = new Stack<IRtfDestination>();
            // Starting with the document contents on the stack lets RtfInsertionPoint work before
            // any group is pushed; Peek on an empty stack throws InvalidOperationException.
            RtfInsertionStack.Push(RtfDocument.Contents);
        }

        private void InitializeHtml()
        {
            var bodyElem = new XElement("BODY");
            this.Document = new XDocument(new XElement("HTML", bodyElem));
            // Everything written through Body is placed inside the BODY element.
            this.Body = bodyElem.CreateWriter();
        }

        public XDocument Document { get; set; }

        public XmlWriter Head { get; set; }

        public XmlWriter Body { get; private set; }

        public string FinalHtmlOutput
        {
            get
            {
                StringWriter sw = new StringWriter();
                // SaveOptions.None produces indented output.
                this.Document.Save(sw, SaveOptions.None);
                return sw.ToString();
            }
        }

        public Stack<IRtfDestination> RtfInsertionStack { get; set; }

        public IRtfDestination RtfInsertionPoint
        {
            get { return RtfInsertionStack.Peek(); }
        }

        public void PushRtfGroup()
        {
            var group = new RtfGroup();
            RtfInsertionPoint.Items.Add(group);
            // Items added after this go inside the group until its contents are popped off
            // RtfInsertionStack.
            RtfInsertionStack.Push(group.Contents);
        }

        public RtfDocument RtfDocument { get; set; }

        public StringWriter StyleWriter { get; set; }

        public Stack<Brush> BackgroundColor { get; set; }

        public string GetStyleReference(Style style)
        {
            return null;
        }

        private Dictionary<Style, string> styleReferences = new Dictionary<Style, string>();

        private object ResolveRealValue(object p)
        {
            var markupExtension = p as MarkupExtension;
            if(markupExtension != null)
            {
                return markupExtension.ProvideValue(null);
            }
            return p;
        }
    }
}
