/*
 * Prints text through WPF by building a FlowDocument, appending content with TextRange.Load at the
 * document end, and handing it to Print(FlowDocument), which asks the user for a printer and
 * writes the paginated document as XPS. One entry point prints a plain-text header at font size 11
 * followed by RTF; the other prints RTF alone.
 */
using System;
using System.IO;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;

namespace ProFit.Application.GlobalViews
{
    internal static class RichTextPrinter
    {
        public static void PrintWithPlaintextHeader(string plaintextHeader, string rtfText)
        {
            FlowDocument doc = new FlowDocument();

            // First line plain text
            using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(plaintextHeader)))
            {
                // An empty range at the document end makes Load append the content rather than
                // replace what is already there.
                TextRange textRange = new TextRange(doc.ContentEnd, doc.ContentEnd);
                textRange.Load(stream, DataFormats.Text);
                textRange.ApplyPropertyValue(TextElement.FontSizeProperty, 11.0);
            }

            // Load RtfText
            using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(rtfText)))
            {
                TextRange textRange = new TextRange(doc.ContentEnd, doc.ContentEnd);
                textRange.Load(stream, DataFormats.Rtf);
            }

            Print(doc);
        }

        public static void Print(string text)
        {
            FlowDocument doc = new FlowDocument();

            using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(text)))
            {
                TextRange textRange = new TextRange(doc.ContentEnd, doc.ContentEnd);
                textRange.Load(stream, DataFormats.Rtf);
            }

            Print(doc);
        }

        public static void Print(FlowDocument document)
        {
            PrintDocumentImageableArea pDIA = null;
            // This overload shows the print dialog; pDIA stays null when the user cancels, and
            // printing is then skipped.
            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(ref pDIA);
            if (pDIA == null)
            {
                return;
            }

            // Change how the FlowDocument is pagenated to match the printer's output region
            DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            paginator.PageSize = new Size(pDIA.MediaSizeWidth, pDIA.MediaSizeHeight);
            Thickness margin = document.PagePadding;
            // Each margin becomes the larger of the existing padding and the printer's
            // non-printable border. Example: media width 816, origin 48 and extent 720 give a
            // right border of 816 - 768 = 48, so a right padding of 20 grows to 48.
            document.PagePadding = new Thickness(
                Math.Max(pDIA.OriginWidth, margin.Left),
                Math.Max(pDIA.OriginHeight, margin.Top),
                Math.Max(pDIA.MediaSizeWidth - (pDIA.OriginWidth + pDIA.ExtentWidth), margin.Right),
                Math.Max(pDIA.MediaSizeHeight - (pDIA.OriginHeight + pDIA.ExtentHeight), margin.Bottom));
            // An infinite column width keeps the text in a single column per page instead of
            // FlowDocument's default multi-column layout.
            document.ColumnWidth = double.PositiveInfinity;

            xpsdw.Write(paginator);
        }
    }
}
