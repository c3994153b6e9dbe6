/*
 * Renders the given visuals into an in-memory XPS document and shows it in a maximized, resizable
 * modal preview window instead of sending it straight to a printer. Printing happens later from
 * the viewer's own print command, which opens a separate print dialog and prints the document's
 * paginator under the stored description. Print hands its work to the current dispatcher, so it
 * returns before the preview appears, and any failure is reported through PrintEngineHelpers
 * rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using ProFit.Application.Main.Managers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Printing
{
    internal class PrintPreviewPrintEngine : IPrintEngine
    {
        /// <summary>
        /// Always true because no dialog comes before the preview; the user confirms later with the
        /// viewer's print button.
        /// </summary>
        public bool ConfirmPrint()
        {
            return true;
        }

        public Size GetPrintableArea()
        {
            var paperKind = PrintingValidationManager.Instance.PrintingPaperKind;
            // An A4 setting returns a fixed size without creating a print dialog; any other paper
            // kind asks a new PrintDialog.
            if (paperKind == PaperKind.A4)
                return new Size(793.8, 1122.6);

            var dialog = new PrintDialog();

            // If reading the printable area throws, a fixed fallback size is returned instead.
            try
            {
                return new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            }
            catch
            {
                return new Size(816, 1056);
            }
        }

        public void Print(string description, params Visual[] visuals)
        {
            // The work is queued on the current dispatcher, so Print returns at once; exceptions
            // are caught inside the callback because they cannot reach the caller from there.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                try
                {
                    PrintUtils.CreateAndUseXpsDocument(doc => ShowPrintPreview(doc, description), visuals);
                }
                catch (Exception exc)
                {
                    PrintEngineHelpers.HandlePrintException(exc);
                }
            });
        }

        private static void ShowPrintPreview(XpsDocument doc, string description)
        {
            // NaN width and height leave the viewer auto-sized, so it fills the resizable dialog.
            var printPreview = new SafeDocumentViewer
                {
                    Width = Double.NaN,
                    Height = Double.NaN,
                    Document = doc.GetFixedDocumentSequence(),
                    Description = description
                };

            // ShowDialog blocks until the window closes. This keeps the XPS package registered and
            // open while it is viewed, since CreateAndUseXpsDocument removes and disposes it only
            // after this action returns.
            new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PrintPreview),
                Content = printPreview,
                SizeToContent = SizeToContent.Manual,
                ResizeMode = ResizeMode.CanResize,
                WindowState = WindowState.Maximized,
                ShowInTaskbar = true
            }.ShowDialog();
        }

        public bool DoPrintingValidationActions()
        {
            return PrintEngineHelpers.DoPrintingValidationActions();
        }

        #region PrintPreview Subclasses

        private class SafeDocumentViewer : DocumentViewer
        {
            public string Description { get; set; }

            protected override void OnPrintCommand()
            {
                var viewerWindow = Window.GetWindow(this);

                try
                {
                    var oldTopMost = viewerWindow.Topmost;
                    // Topmost is turned off, both now and on activation, so the print dialog is
                    // not hidden behind the preview; both settings are restored after printing.
                    viewerWindow.Topmost = false;
                    SetTopMostOnActivated(viewerWindow, false);

                    var dialog = new SafePrintDialog();
                    bool? result = dialog.ShowDialog(viewerWindow);
                    // A cancelled or closed dialog gives false or null, and nothing is printed.
                    if (result.GetValueOrDefault())
                    {
                        dialog.PrintDocument(Document.DocumentPaginator, Description);
                    }
                    viewerWindow.Topmost = oldTopMost;
                    SetTopMostOnActivated(viewerWindow, true);
                }
                catch (PrintSystemException exc) //A combination of several exceptions the PrintDialog print method would throw.
                {
                    // A PrintSystemException also closes the preview window; any other exception
                    // leaves it open.
                    PrintEngineHelpers.HandlePrintException(exc);
                    viewerWindow.Close();
                }
                catch (Exception exc)
                {
                    PrintEngineHelpers.HandlePrintException(exc);
                }
            }

            private void SetTopMostOnActivated(Window parentWindow, bool value)
            {
                // Only TopMostDialog windows have this setting; other windows are left unchanged.
                if (parentWindow is Zenrovio.Shared.Controls.WPF.TopMostDialog topMostDialog)
                    topMostDialog.SetTopmostOnActivated = value;
            }
        }

        #endregion
    }
}
