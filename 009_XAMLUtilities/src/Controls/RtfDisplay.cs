/*
 * A control that shows an RTF string in a flow document viewer taken from its template. The
 * document is rebuilt whenever Rtf changes or a template is applied, because either can come
 * first, and nothing loads until both the viewer and the string exist. A class-level hyperlink
 * handler opens only absolute http, https and mailto links with the system shell.
 */
namespace XAMLUtilities.Controls
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    [TemplatePart(Name = PART_DocumentViewer, Type = typeof(FlowDocumentScrollViewer))]
    public class RtfDisplay : Control
    {
        public static readonly DependencyProperty RtfProperty;
        private const string PART_DocumentViewer = "PART_DocumentViewer";
        private FlowDocumentScrollViewer viewer;

        static RtfDisplay()
        {
            RtfProperty = DependencyProperty.Register("Rtf", typeof(string), typeof(RtfDisplay), new UIPropertyMetadata(null, RtfChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RtfDisplay), new FrameworkPropertyMetadata(typeof(RtfDisplay)));
            // A class handler receives Hyperlink clicks bubbling out of every RtfDisplay instance
            // without per-instance subscriptions.
            EventManager.RegisterClassHandler(typeof(RtfDisplay), Hyperlink.ClickEvent, new RoutedEventHandler(Hyperlink_Click));
        }

        public string Rtf
        {
            get { return (string)GetValue(RtfProperty); }
            set { SetValue(RtfProperty, value); }
        }

        private static void RtfChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((RtfDisplay)sender).LoadSource();
        }

        private static void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = e.OriginalSource as Hyperlink;
            if (hl != null && hl.NavigateUri != null && IsWebLink(hl.NavigateUri))
            {
                // Links with other schemes or relative addresses are left unhandled.
                Process.Start(hl.NavigateUri.AbsoluteUri);
            }
        }

        private static bool IsWebLink(Uri uri)
        {
            return uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp
                    || uri.Scheme == Uri.UriSchemeHttps
                    || uri.Scheme == Uri.UriSchemeMailto);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Becomes null when the template has no such part, and LoadSource then does nothing.
            this.viewer = Template.FindName(PART_DocumentViewer, this) as FlowDocumentScrollViewer;

            LoadSource();
        }

        private void LoadSource()
        {
            // Setting Rtf to null keeps the previously loaded document on screen.
            if (this.viewer == null || Rtf == null) return;

            var doc = new FlowDocument();
            // The string is encoded as UTF-8 bytes because TextRange.Load reads a stream; the
            // using block disposes the stream once loading ends.
            using (Stream stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(Rtf)))
            {
                new TextRange(doc.ContentStart, doc.ContentEnd).Load(stream, DataFormats.Rtf);
            }
            this.viewer.Document = doc;
        }
    }
}
