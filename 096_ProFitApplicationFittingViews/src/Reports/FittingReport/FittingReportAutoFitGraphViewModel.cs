using System.Globalization;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// ViewModel for an Auto Fit graph of a device for a side. Extends <see cref="FittingReportFullPageGraphViewModel"/>.
    /// </summary>
    public class FittingReportAutoFitGraphViewModel : FittingReportFullPageGraphViewModel
    {
        /// <summary>
        /// Constructor for the Auto Fit graph report.
        /// </summary>
        /// <param name="fittingGraphViewModel">The graph data to use.</param>
        /// <param name="side">The side that the data is from.</param>
        public FittingReportAutoFitGraphViewModel(FittingGraphViewModel fittingGraphViewModel, Side side)
            : base(string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Header_AutoFit_GraphTitleTop), FittingReportUtils.GetSideName(side)), fittingGraphViewModel)
        {
        }

        /// <summary>
        /// Sets active this HA so its data can be shown on the Fitting graphs.
        /// </summary>
        protected override void SetActive()
        {
            // Base activation runs first so the visibility settings below override whatever it
            // sets.
            base.SetActive();

            // The Auto Fit page shows only the average target curve; all other targets and every
            // response curve, including max output, are hidden.
            FittingGraphViewModel.TargetCurves.SetLoudVisibility(false);
            FittingGraphViewModel.TargetCurves.SetAverageVisibility(true);
            FittingGraphViewModel.TargetCurves.SetSoftVisibility(false);
            FittingGraphViewModel.ResponseCurves.SetSoftVisibility(false);
            FittingGraphViewModel.ResponseCurves.SetAverageVisibility(false);
            FittingGraphViewModel.ResponseCurves.SetLoudVisibility(false);
            FittingGraphViewModel.ResponseCurves.SetMaxOutputVisibility(false);
        }
    }
}
