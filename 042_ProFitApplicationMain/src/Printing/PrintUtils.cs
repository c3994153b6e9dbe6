using System;
using ProFit.Application.FittingViews.Reports;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Printing
{
    /// <summary> Collection of Print Utility methods (originally copied from the Report Tools code). </summary>
    internal static class PrintUtils
    {
        /// <summary> Adds the Margins around the given page and prints the page using the given <see cref="IPrintEngine"/>. </summary>
        /// <param name="printEngine">The IPrintEngine being used for the print.</param>
        /// <param name="description">The report which is being printed.</param>
        /// <param name="pages"><see cref="FrameworkElement"/> array of pages to print.</param>
        internal static void AddWpfMarginsAndPrint(IPrintEngine printEngine, string description,
            params FrameworkElement[] pages)
        {
            // Nothing is printed and no message is shown when the engine is null or there are no
            // pages.
            if (printEngine == null || pages == null || !pages.Any()) return;

            Exception ex = null;

            var appSettingPrintToDialog =
                AppConfigSettings.GetAppSettingFromAnywhere("PrintReportsToDialog");
            // When the PrintReportsToDialog setting is "true" (in any case), the printing engine
            // is bypassed completely and no margin sizing takes place.
            if (appSettingPrintToDialog != null && appSettingPrintToDialog.ToLowerInvariant() == "true")
            {
                ReportUtils.PrintToDialog(pages);
            }
            else
                try
                {
                    //Get the paper size given from the printer.
                    var printableArea = printEngine.GetPrintableArea();

                    var printableHeight = printableArea.Height;
                    var printableWidth = printableArea.Width;

                    //Set margin on the sheet. (Due to not being able to print on very edge of a piece of paper).
                    var arrangedPages = ReportUtils.SizeElementsForPrintingAndActivate(pages, printableHeight, printableWidth).ToArray();
                    // Exceptions that the engine catches itself do not reach this method; only
                    // errors thrown while sizing or before printing produce the message below.
                    printEngine.Print(description, arrangedPages);
                }
                catch (Exception exception)
                {
                    ex = exception;
                }

            // The error message is shown after the try block so every failure on this path is
            // reported the same way.
            if (ex == null) return;

            SimpleCustomWpfMessageBox.Show(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExceptionInPrintOperation) + Environment.NewLine + Environment.NewLine + Environment.NewLine +
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PrintExceptionMessage) + Environment.NewLine + Environment.NewLine + ex.Message,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PrintErrorCaption),
                MessageBoxButtons.OK, CustomMessageBoxIcon.Error, "");
        }

        /// <summary> Creates and uses an <see cref="XpsDocument"/>.
        /// Converts given visual to an XPS file and uses 
        /// "memorystream" for storage and fast retrival.
        /// This also ensures that we care not eliminating storage persistence using local files. </summary>
        /// <param name="action">Action to perform with the XpsDocument after it has been created</param>
        /// <param name="visuals">The visuals to place in the XpsDocument</param>
        internal static void CreateAndUseXpsDocument(Action<XpsDocument> action, IEnumerable<Visual> visuals)
        {
            // The visuals are materialized once so the emptiness check and the writing step do not
            // enumerate the source twice.
            var visualList = visuals as IList<Visual> ?? visuals.ToList();
            if (!visualList.Any()) return;
            if (action == null) return;
            using (Stream stream = new MemoryStream())
            {
                // A unique memorystream URI keys this document in the process-wide PackageStore,
                // so concurrent or nested prints do not collide.
                var inMemoryUri = new Uri(@"memorystream://" + Guid.NewGuid().ToString("D") + ".xps", UriKind.Absolute);
                // The package is written and closed before reading, since XPS content is only
                // complete after the writer package is disposed.
                using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                using (var doc = new XpsDocument(package, CompressionOption.SuperFast, inMemoryUri.ToString()))
                    AddVisualsToXpsDocument(visualList, doc);

                stream.Flush();
                // The stream is rewound so the read-only package sees the document from its start.
                stream.Position = 0;

                using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        // The package is registered under the URI because fixed document parts are
                        // resolved through PackageStore; the finally removes it even when the
                        // action throws.
                        PackageStore.AddPackage(inMemoryUri, package);
                        using (var doc = new XpsDocument(package, CompressionOption.SuperFast, inMemoryUri.ToString()))
                            action(doc);
                    }
                    finally
                    {
                        PackageStore.RemovePackage(inMemoryUri);
                    }
                }
            }
        }

        /// <summary> Adds the specified visual content to the document. </summary>
        /// <param name="visuals"> Enumeration containing individual visual content to add. </param>
        /// <param name="doc"> Document for returning xps document to. </param>
        private static void AddVisualsToXpsDocument(IEnumerable<Visual> visuals, XpsDocument doc)
        {
            // A visuals collator writes every visual as a page of one fixed document, in order.
            var collator = XpsDocument.CreateXpsDocumentWriter(doc).CreateVisualsCollator();
            if (collator == null) return;
            collator.BeginBatchWrite();
            foreach (var visual in visuals)
                collator.Write(visual);

            // Ends the batch so the document is finalized; without this call the pages written
            // above are not committed.
            collator.EndBatchWrite();
        }

        internal static DocumentPaginator GetDocumentPaginator(XpsDocument doc)
        {
            var documentSequence = doc.GetFixedDocumentSequence();
            // Returns null at any missing level; only the first document in the sequence is
            // paginated.
            if (documentSequence == null) return null;

            var documentReference = documentSequence.References.FirstOrDefault();
            if (documentReference == null) return null;

            var document = documentReference.GetDocument(false);
            if (document == null) return null;

            return document.DocumentPaginator;
        }
    }
}
