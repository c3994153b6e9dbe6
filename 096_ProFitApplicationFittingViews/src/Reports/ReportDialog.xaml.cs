using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports
{
    /// <summary>
    /// Dialog that shows report pages one below the other.
    /// Each page is sized as a portrait Letter (8.5" x 11" - 96 DPI is the unit for WPF).
    /// </summary>
    public partial class ReportDialog : Window
    {
        public ReportDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Counts pages added so far, so the first page gets the label "PAGE 1" and later pages
        /// count up from there.
        /// </summary>
        private int numberOfPages = 0;

        /// <summary>
        /// Adds a page to the print dialog with pagination indicators.
        /// </summary>
        /// <param name="page">The page to add.</param>
        public void AddPage(FrameworkElement page)
        {
            // The counter is raised before the label is built, so it always matches the page being
            // added.
            numberOfPages++;
            // Each page takes four rows: three banner lines and then the page itself. They are
            // added in this order so the banner sits above its page.
            List<FrameworkElement> elements = new List<FrameworkElement>()
            {
                new TextBlock(){ Text = "==================" },
                new TextBlock(){ Text = $"PAGE {numberOfPages}" },
                new TextBlock(){ Text = "==================" },
                page
            };

            foreach (FrameworkElement element in elements)
            {
                // Every element gets its own Auto-height row, so each row is as tall as its
                // content and the grid grows with every call.
                this.content.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                this.content.Children.Add(element);
                // The row just added is the last one, so its index is Count - 1. For example, the
                // second page's content lands in row 7.
                Grid.SetRow(element, this.content.RowDefinitions.Count - 1);
            }
        }
    }
}
