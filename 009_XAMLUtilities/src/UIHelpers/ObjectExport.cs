using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XAMLUtilities.Commands;
using XAMLUtilities.Controls;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.UIHelpers.Interfaces;

namespace XAMLUtilities.UIHelpers
{
    /// <summary>
    /// Turns an object into what the copy and print commands hand on: a clipboard data object or a
    /// printable document.
    /// </summary>
    public static class ObjectExport
    {
        /// <summary>
        /// Printed under exported objects; the application sets it.
        /// </summary>
        public static string CopyrightText { get; set; } = string.Empty;

        /// <summary>
        /// The object's export document, with CopyrightText as its last paragraph.
        /// </summary>
        public static FlowDocument GetExportDocument(ICreateSummary summary, SummaryOptions options)
        {
            var document = new SummaryFlowDocument { SummaryOptions = options, DataContext = summary };
            document.Blocks.Add(new Paragraph(new Run(CopyrightText)) { FontSize = 8 });
            return document;
        }

        /// <summary>
        /// Builds the data object for obj in the given clipboard formats and puts it on the clipboard.
        /// A summary object gives its export document in the text formats of TextSerialization (HTML, RTF
        /// and text; only the given ones when formats are given); any other object gives its standalone
        /// visual as an image and its name as text.
        /// </summary>
        public static DataObject PrepareDataObject(object obj, double width, ObservableList<string> formats)
        {
            var data = new DataObject();
            var summary = obj as ICreateSummary;
            if (summary != null)
            {
                var document = GetExportDocument(summary, new SummaryOptions(SummaryMode.Export));
                if (width > 0)
                    document.PageWidth = width;
                var all = new DataObject();
                TextSerialization.TextSerialization.SerializeForClipboard(document, all);
                foreach (var format in formats != null && formats.Count > 0 ? formats.ToArray() : all.GetFormats(false))
                {
                    if (all.GetDataPresent(format))
                        data.SetData(format, all.GetData(format));
                }
            }
            else if (obj != null)
            {
                var visual = PrintPreviewCommand.BuildStandaloneVisual(obj);
                PrintPreviewCommand.PrepareStandaloneVisual(visual, width > 0 ? width : double.PositiveInfinity, double.PositiveInfinity);
                var size = visual.DesiredSize;
                var bitmap = new RenderTargetBitmap((int)Math.Ceiling(Math.Max(size.Width, 1)), (int)Math.Ceiling(Math.Max(size.Height, 1)), 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                data.SetImage(bitmap);
                data.SetText(obj.GetName() ?? obj.ToString());
            }
            Clipboard.SetDataObject(data, true);
            return data;
        }
    }
}
