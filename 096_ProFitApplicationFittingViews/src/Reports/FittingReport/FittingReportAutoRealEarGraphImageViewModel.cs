using System.Windows.Media;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using System.Windows.Media.Imaging;
using System;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// ViewModel for an Auto Real Ear graph image of a device for a side. Extends <see cref="ViewModelBase"/>.
    /// </summary>
    public class FittingReportAutoRealEarGraphImageViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor for an Auto Real Ear graph image report.
        /// </summary>
        /// <param name="side">The side that the data is from.</param>
        /// <param name="graphPath">The Graph image path</param>
        /// <param name="graphLegendPath">The Legend image path</param>
        public FittingReportAutoRealEarGraphImageViewModel(Side side, string graphPath, string graphLegendPath)
            : base(null)
        {
            string header = UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.Header_AutoRealEar_GraphTitle, FittingReportUtils.GetSideName(side));

            // OnLoad reads the whole file during EndInit so the file is not held open afterwards,
            // and IgnoreImageCache makes a rewritten file at the same path load fresh.
            BitmapImage TempGraphImage = new BitmapImage();
            TempGraphImage.BeginInit();
            TempGraphImage.CacheOption = BitmapCacheOption.OnLoad;
            TempGraphImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // The path must be absolute; a relative or null path throws here, and a missing file
            // fails during EndInit with OnLoad.
            TempGraphImage.UriSource = new System.Uri(graphPath);
            TempGraphImage.EndInit();

            // Same load settings as the graph image, for the same reasons.
            BitmapImage TempGraphLegendImage = new BitmapImage();
            TempGraphLegendImage.BeginInit();
            TempGraphLegendImage.CacheOption = BitmapCacheOption.OnLoad;
            TempGraphLegendImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            TempGraphLegendImage.UriSource = new System.Uri(graphLegendPath);
            TempGraphLegendImage.EndInit();

            // Header and both images are set once here; the setters are private, so they never
            // change after construction.
            Initialize(header, TempGraphImage, TempGraphLegendImage);
        }

        /// <summary>
        /// The header text for the view.
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        /// Gets the image for the graph
        /// </summary>
        public ImageSource GraphImage { get; private set; }

        /// <summary>
        /// Gets the image for the graph legend
        /// </summary>
        public ImageSource GraphLegendImage { get; private set; }


        /// <summary>
        /// Initializes this view model instance with the supplied header, graph image and legend image.
        /// </summary>
        /// <param name="header">The header to be displayed on this view model instance</param>
        /// <param name="graphImage">The image of the graph</param>
        /// <param name="graphLegendImage">The image of the graph legend</param>
        protected void Initialize(string header, ImageSource graphImage, ImageSource graphLegendImage)
        {
            this.Header = header;
            this.GraphImage = graphImage;
            this.GraphLegendImage = graphLegendImage;
        }
    }
}
