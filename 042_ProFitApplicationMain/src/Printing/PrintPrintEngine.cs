/*
 * Prints visuals directly to a printer through a PrintDialog that this class itself is. The
 * printer and ticket the user picks in ConfirmPrint therefore also decide the printable area and
 * the target of PrintDocument, so callers need ConfirmPrint before GetPrintableArea and Print.
 * Only ISO A4 and North America Letter pass the page size check, and a ticket without a named size
 * is printed anyway.
 */
using System;
using ProFit.Application.Main.Managers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace ProFit.Application.Main.Printing
{
    /// <summary> Printing engine for printing directly to a printer. </summary>
    public class PrintPrintEngine : PrintDialog, IPrintEngine
    {
        /// <summary> Shows the UI to confirm the print attempt and returns true if the user hit print. </summary>
        public bool ConfirmPrint()
        {
            var logger = BasicLogManager.GetLogger(GetType());

            // GetValueOrDefault turns a null result into false, which counts as cancelled.
            if (ShowDialog().GetValueOrDefault())
            {
                logger.Info("User clicked Print on the PrintDialog");

                // Used only as label text in the log messages.
                const string pageMediaSizeName = "pageMediaSizeName";
                // Without a named page size the check cannot be made, so printing goes ahead.
                if (PrintTicket.PageMediaSize.PageMediaSizeName.HasValue)
                {
                    var pageMediaSize = PrintTicket.PageMediaSize.PageMediaSizeName.Value;
                    switch (pageMediaSize)
                    {
                        case System.Printing.PageMediaSizeName.ISOA4:
                        case System.Printing.PageMediaSizeName.NorthAmericaLetter:
                            logger.Info($"Valid page size selected: ({pageMediaSizeName} = {pageMediaSize})");
                            return true;
                        default:
                            logger.Info(
                                $"Invalid page size selected, aborting print and notifying user: ({pageMediaSizeName} = {pageMediaSize})");
                            // The user is warned about the paper size, and false stops the print.
                            PrintEngineHelpers.DisplayPaperSizeMismatchWarning();
                            return false;
                    }
                }

                logger.Info("Could not validate page size, attempting to print anyway.");
                return true;
            }

            logger.Info("Print was canceled by user.");
            return false;
        }

        public Size GetPrintableArea()
        {
            // Reflects the printer and ticket from the last dialog, so it only has meaning after
            // ConfirmPrint.
            return new Size(PrintableAreaWidth, PrintableAreaHeight);
        }

        public void Print(string description, params Visual[] visuals)
        {
            try
            {
                // Prints the paginator of the first document in the XPS sequence. Errors are
                // handled here and not rethrown, so callers see no exception.
                PrintUtils.CreateAndUseXpsDocument(doc => PrintDocument(PrintUtils.GetDocumentPaginator(doc), description), visuals);
            }
            catch (Exception ex)
            {
                PrintEngineHelpers.HandlePrintException(ex);
            }
        }

        /// <summary> Calls the static setting validations and shows a message if printing is not allowed. </summary>
        public bool DoPrintingValidationActions()
        {
            // Settings are re-read first so that PrintingAvailable reflects the current
            // configuration.
            PrintingValidationManager.Instance.ReValidateSettings();

            if (PrintingValidationManager.Instance.PrintingAvailable)
                return PrintEngineHelpers.DoPrintingValidationActions();

            // When printing is unavailable, the helper checks are skipped, an error box is shown
            // and false is returned.
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ErrorPrintSettingsInvalid),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PrintError),
                MessageBoxButtons.OK, CustomMessageBoxIcon.Error, "");
            return false;
        }
    }
}
