using PRINOZO.Common.Extensions.System;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports
{
    public static class ReportUtils
    {
        /// <summary>
        /// 8.5 x 96 = 816 and 11 x 96 = 1056 device-independent units.
        /// </summary>
        public static readonly Size DefaultPrintableSize = new Size(816, 1056); // Standard Letter Portrait size (8.5 x 11); WPF uses 96 DPI as its physical unit

        /// <summary>
        /// Wraps each non-null page in a margin grid and forces a layout pass at the page size, so
        /// ActualWidth and ActualHeight are valid before the page is shown. A NaN height or width
        /// falls back to the Letter default.
        /// </summary>
        public static IEnumerable<FrameworkElement> SizeElementsForPrintingAndActivate(IEnumerable<FrameworkElement> pages, double pageHeight = Double.NaN, double pageWidth = Double.NaN)
        {
            // 48 units is 0.5 inch at 96 per inch. It is applied on all four sides.
            Thickness pageMargin = new Thickness(48); // Sets margin of 0.5 inches
            if (Double.IsNaN(pageHeight))
            {
                pageHeight = DefaultPrintableSize.Height;
            }
            if (Double.IsNaN(pageWidth))
            {
                pageWidth = DefaultPrintableSize.Width;
            }
            Size pageSize = new Size(pageWidth, pageHeight);

            List<FrameworkElement> sizedElements = new List<FrameworkElement>();
            // Null pages are skipped, so the result can have fewer elements than the input, or
            // none at all.
            foreach (FrameworkElement element in pages.Where(x => x != null))
            {
                Grid wrapper = new Grid() { Margin = pageMargin }; // sets margin of 0.5 inches
                wrapper.Children.Add(element);
                // Measure and Arrange run before UpdateLayout, so the wrapper's actual size is
                // fixed at the page size even though it is not yet in a window.
                wrapper.Measure(pageSize);
                wrapper.Arrange(new Rect(new Point(), pageSize));
                wrapper.UpdateLayout();
                sizedElements.Add(wrapper);
            }
            return sizedElements;
        }

        /// <summary>
        /// Renders the provided pages to a dialog and shows the dialog.
        /// </summary>
        /// <param name="pages">The framework elements to include as report pages.</param>
        public static void PrintToDialog(params FrameworkElement[] pages)
        {
            // An empty call shows no dialog at all.
            if (!pages.Any())
            {
                return;
            }

            // Convert pages into printable elements
            var printableElements = SizeElementsForPrintingAndActivate(pages).AsList();
            // Every page may have been null and filtered out. In that case there is nothing to
            // show either.
            if (!printableElements.Any())
            {
                return;
            }

            // Create print dialog and add pages to it.
            ReportDialog printDialog = new ReportDialog();
            foreach (var element in printableElements)
            {
                printDialog.AddPage(element);
            }

            // Sets the window width to the width of the first element
            printDialog.Width = printableElements.First().ActualWidth + SystemParameters.ScrollWidth;

            // Modal: this call blocks until the dialog is closed.
            printDialog.ShowDialog();
        }
    }
}
