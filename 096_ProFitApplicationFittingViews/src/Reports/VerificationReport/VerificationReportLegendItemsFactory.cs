using System.Collections.Generic;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Factory class to create a list of legend items for the verification report.
    /// </summary>
    public class VerificationReportLegendItemsFactory
    {
        /// <summary>
        /// Only read in GetItems, so the legend reflects the selections at the time GetItems is
        /// called.
        /// </summary>
        private IDisplayOptionsInfoProvider _displayMenuVM;

        private bool _ftEnabled;

        /// <summary>
        ///     Creates a new instance of the legend build.
        /// </summary>
        public VerificationReportLegendItemsFactory(IDisplayOptionsInfoProvider displayMenuVM, bool FTEnabled)
        {
            _displayMenuVM = displayMenuVM;
            _ftEnabled = FTEnabled;
        }

        /// <summary>
        ///     Returns a new instance of a list of legend items.
        /// </summary>
        /// <returns></returns>
        public List<VerificationReportLegendItem> GetItems()
        {
            var items = new List<VerificationReportLegendItem>();

            // Keeps the order of the provider's options and includes only selected ones.
            foreach (var option in _displayMenuVM.DisplayOptions)
            {
                if (option.Selected)
                {
                    items.Add(new VerificationReportLegendItem(option.DisplayOption, option.Label));
                }
            }
            // Frequency translation adds two area entries with no curve; their fills are
            // semi-transparent (alpha 64 and 56 of 255).
            if (_ftEnabled)
            {
                items.Add(new VerificationReportLegendItem(null, UITranslator.GetString(ProFitStringKeys.GRAPHS_Legend_AudibilityBear), Color.FromArgb(64, 112, 192, 112)));
                items.Add(new VerificationReportLegendItem(null, UITranslator.GetString(ProFitStringKeys.GRAPHS_Legend_ReceivedSpeech), Color.FromArgb(56, 255, 255, 119)));
            }

            return items;
        }
    }
}
