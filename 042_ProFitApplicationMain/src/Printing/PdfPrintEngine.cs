using ProFit.Application.Main.Managers;
using ProFit.Framework.Components;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Printing;
using System.Windows.Controls;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

using ProFit.Application.FittingViews.CustomPrintDialog;
using ProFit.Controls.CustomMessageCore;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the mechanism for printing reports
	/// </summary>
	public class PdfPrintEngine : IPrintEngine
    {

	#region Constants

		/// <summary>
		/// The dpi to use for rendering before converting to pdf
		/// </summary>
		private const int RenderDpi = 120;
		/// <summary>
		/// The target dpi for the print.
		/// </summary>
		private const int PrintDpi = 72;
		/// <summary>
		/// The ratio between source and target DPI values
		/// </summary>
		private const double RenderRatio = (double)RenderDpi / (double)PrintDpi;
		/// <summary>
		/// The ratio between pdf units and inch units
		/// </summary>
		private const double PrintRatio = (double)PrintDpi / 120.0;

	#endregion Constants

	#region Members and Properties

		/// <summary>
		/// Gets the <see cref="MemoryStream"/> of the Pdf Document.
		/// </summary>
		public MemoryStream PdfMemoryStream { get; private set; }

	#endregion Members and Properties

	#region IPrintEngine Members

		/// <summary>
		/// Dummy function returning 'true', no confirmation needed for pdf output
		/// </summary>
		/// <returns></returns>
		public bool ConfirmPrint()
		{
			// Writing a PDF needs no user confirmation, so this always returns true.
			return true;
		}

		/// <summary>
		/// Gets the printable area
		/// 
		/// This value is stored in device-independent units 
		/// (1/96th inch) and not pixels
		/// </summary>
		/// <returns></returns>
		public Size GetPrintableArea()
		{
            // An A4 setting returns fixed A4 dimensions in 1/96 inch without consulting any
            // printer.
            if (PrintingValidationManager.Instance.PrintingPaperKind == PaperKind.A4)
                return new Size(793.8, 1122.6);	// A4 ratio

            PrintDialog pd = new PrintDialog();
			try
			{
				// Reading the printable area can fail, for example when no printer is installed,
				// which falls back to letter size, 8.5 by 11 inches at 96 units.
				return new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
			}
			catch
			{
				return new Size(816, 1056);		// Default for letter size
			}
		}

		/// <summary>
		/// Prints the specified visuals
		/// </summary>
		/// <param name="description">The document description</param>
		/// <param name="visuals">The visuals to print</param>
		public void Print(string description, params Visual[] visuals)
		{
			// Convert pages to bitmap images

			List<BitmapSource> bitmapSources = new List<BitmapSource>();

			// Visuals that are not framework elements are skipped, so the PDF can have fewer pages
			// than visuals.
			foreach (Visual v in visuals)
			{
				FrameworkElement fe = v as FrameworkElement;
				if ( fe != null )
				{
					BitmapSource bitmapSource = CopyAsBitmap(fe);
					// A zero-sized element yields null here, and the list does not filter it out.
					bitmapSources.Add(bitmapSource);
				}
			}

			// Print images to output stream

			PrintImagesToMemoryStream(bitmapSources, description);
		}

		/// <summary>
		/// Prints the bitmap sources to a MemoryStream.
		/// </summary>
		/// <param name="bitmapSources">BitmapSources to print</param>
		/// <param name="description">The document description</param>
		private void PrintImagesToMemoryStream(IEnumerable<BitmapSource> bitmapSources, string description)
		{
			// Each print replaces the previous stream, so a consumer must finish reading it before
			// the next print.
			if (PdfMemoryStream != null)
			{
				PdfMemoryStream.Dispose();
				PdfMemoryStream = null;
			}

			PdfMemoryStream = ConvertImagesToPdfStream(bitmapSources);
		}
	#endregion IPrintEngine Members

	#region Member Functions

		/// <summary>
		/// Copies the specified framework element as a new
		/// bitmap source.
		/// </summary>
		/// <param name="frameworkElement"></param>
		/// <returns></returns>
		public static BitmapSource CopyAsBitmap(FrameworkElement frameworkElement)
		{
			// Get dimension

			int width = (int)(Math.Max(frameworkElement.DesiredSize.Width, frameworkElement.ActualWidth) * RenderRatio);
			// Render size is scaled by 120/72; for example an element 720 units wide becomes a
			// 1200 pixel bitmap.
			int height = (int)(Math.Max(frameworkElement.DesiredSize.Height, frameworkElement.ActualHeight) * RenderRatio);

			// Defensive checks

			if (width == 0 || height == 0)
				return null;

			// Process

			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap ( 	width, 	height, 
																				RenderDpi, RenderDpi, 
																				PixelFormats.Pbgra32);

			// The element has to be measured and laid out first, or its size reads as zero and no
			// bitmap is produced.
			renderTargetBitmap.Render(frameworkElement);

			// Converted to straight alpha because the PDF image import takes it and not
			// premultiplied pixels.
			var formattedConvertedBitmap = new FormatConvertedBitmap(renderTargetBitmap, PixelFormats.Bgra32, null, 0);

			return formattedConvertedBitmap;
		}

		/// <summary>
		/// The bitmap as a PDF image, handed over as PNG (the form this PDF library reads images in).
		/// </summary>
		private static XImage ToXImage(BitmapSource bitmapSource)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			var pngStream = new MemoryStream();
			encoder.Save(pngStream);
			pngStream.Position = 0;
			return XImage.FromStream(pngStream);
		}

		/// <summary>
		/// Converts a stream of Bitmaps to an Stream of Pdf pages.
		/// </summary>
		/// <param name="bitmapSources">The bitmapSources to convert to pdf.</param>
		private MemoryStream ConvertImagesToPdfStream(IEnumerable<BitmapSource> bitmapSources)
		{
			using (PdfDocument document = new PdfDocument())
			{
				foreach (BitmapSource bitmapSource in bitmapSources)
				{
					PdfPage page = document.AddPage();
					Size pageSize = GetPrintableArea();

					// Converts 1/96 inch units to PDF points at 72 per inch; for example 793.8
					// becomes 595.35.
					page.Width = new PdfSharp.Drawing.XUnit(pageSize.Width * 0.75);
					page.Height = new PdfSharp.Drawing.XUnit(pageSize.Height * 0.75);

					using (XGraphics gfx = XGraphics.FromPdfPage(page))
					{
						using (XImage image = ToXImage(bitmapSource))
						{
							// Render the pages as is - consumers of the pdf file will need to select
							// their own desired landscape/portrait rendering.
							double width = bitmapSource.PixelWidth * PrintRatio;
							// Pixels are scaled by 72/120, which gives back the element's size in
							// points; a 1200 pixel width draws 720 points wide.
							double height = bitmapSource.PixelHeight * PrintRatio;
							
							gfx.DrawImage(image, 0, 0, width, height);
						}
					}
				}

				// The stream is left open for the caller and is not rewound, so its position is at
				// the end after saving.
				MemoryStream memoryStream = new MemoryStream();
				document.Save(memoryStream, false);

				return memoryStream;
			}
        }
        /// <summary>
        /// This is what needs to be called by a consumer
        /// to do validation of settings and a user alert in
        /// If it return false then the consumer does not need to
        /// continue with the printing or preview workflow
        /// </summary>
        /// <returns>true if settings are in place to continue</returns>
        public bool DoPrintingValidationActions()
        {
            // A false result means the paper size mismatch warning was already shown and the
            // caller should stop.
            return PrintEngineHelpers.DoPrintingValidationActions();
        }
		#endregion Member Functions

	}

    /// <summary>
    /// Shared printing helpers: error reporting and the paper size check.
    /// </summary>
    static class PrintEngineHelpers

    {
        internal static void HandlePrintException(Exception exception)
        {
            _log.Error("Exception thrown while printing", exception);

            SimpleCustomWpfMessageBox.Show
            (
                UITranslator.GetString(ProFitStringKeys.WindowsPrintingCouldNot),
                UITranslator.GetString(ProFitStringKeys.WindowsPrintingContactSupport),
                MessageBoxButtons.OK,
                CustomMessageBoxIcon.Alert,
                String.Empty,
                null
            );
        }

        public static bool DoPrintingValidationActions()
        {
            // Settings are validated again on every call, so printer changes made since the last
            // check are picked up.
            PrintingValidationManager.Instance.ReValidateSettings();
            if (!PrintingValidationManager.Instance.IsCorrectPreview)
            {
                DisplayPaperSizeMismatchWarning();
                return false;
            }

            return true;
        }

        public static void DisplayPaperSizeMismatchWarning()
        {
            // The PrintableAreaWidth, PrintableAreaHeight of the PrintDialog object does not correspond with the page size selected in drop down on PrintDialog.
            // Hence we are double checking by comparing with the printing settings in the printer driver.
            SimpleCustomWpfMessageBox.Show
            (
                UITranslator.GetString(ProFitStringKeys.BeMessageBoxMismatchedPaperSizeHeading),
                UITranslator.GetString(ProFitStringKeys.BeMessageBoxMismatchedPaperSizeMsg),
                MessageBoxButtons.OK,

                CustomMessageBoxIcon.Warning,
                string.Empty,
                null
            );
        }

        static readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(PrintEngineHelpers));
    }
}
