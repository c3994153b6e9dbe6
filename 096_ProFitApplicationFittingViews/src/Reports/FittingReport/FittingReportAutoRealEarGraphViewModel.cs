using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// ViewModel for an Auto Real Ear graph of a device for a side. Extends <see cref="ProFit.Application.FittingViews.Reports.FittingReport.FittingReportFullPageGraphViewModel"/>.
    /// </summary>
    public class FittingReportAutoRealEarGraphViewModel : FittingReportFullPageGraphViewModel
    {
        /// <summary>
        /// Kept until activation, where it is loaded into the graph.
        /// </summary>
        private readonly RemTargetMatchModel _dataModel;

        /// <summary>
        /// Constructor for the Auto Real Ear graph report.
        /// </summary>
        /// <param name="autoRealEarMeasurementDataModel">The data to use for the graph.</param>
        /// <param name="fittingGraphViewModel">The fitting graph view model instance to use.</param>
        /// <param name="side">The side the view is for - each side has its own graph.</param>
        public FittingReportAutoRealEarGraphViewModel(RemTargetMatchModel autoRealEarMeasurementDataModel, ProFit.Application.FittingViews.FittingGraphs.FittingGraphViewModel fittingGraphViewModel, PRINOZO.Common.ComponentFramework.Data.Side side)
            : base(UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.Header_AutoRealEar_GraphTitle, FittingReportUtils.GetSideName(side)), fittingGraphViewModel)
        {
            this._dataModel = autoRealEarMeasurementDataModel;
        }

        /// <summary>
        /// Sets the graph 'active' - i.e. adding all the required graph curves for the object.
        /// </summary>
        protected override void SetActive()
        {
            // Base activation runs first so the hiding below wins over any curves it enables.
            base.SetActive();

            // This page shows only the real-ear measurement: every target and response curve,
            // audiogram elements, frequency translation, tinnitus bars and auto-complete curves
            // are hidden.
            this.FittingGraphViewModel.TargetCurves.SetSoftVisibility(false);
            this.FittingGraphViewModel.TargetCurves.SetAverageVisibility(false);
            this.FittingGraphViewModel.TargetCurves.SetLoudVisibility(false);
            this.FittingGraphViewModel.ResponseCurves.SetSoftVisibility(false);
            this.FittingGraphViewModel.ResponseCurves.SetAverageVisibility(false);
            this.FittingGraphViewModel.ResponseCurves.SetLoudVisibility(false);
            this.FittingGraphViewModel.ResponseCurves.SetMaxOutputVisibility(false);
            this.FittingGraphViewModel.AudiogramCurves.ForceHideAudiogramElements = true;
            this.FittingGraphViewModel.FrequencyTranslationCurves.SetVisibility(false);
            this.FittingGraphViewModel.TinnitusBars.SetVisibility(false);
            this.FittingGraphViewModel.ForceHideAutoAccCompleteCurves = true;
            // Loading comes last, after all other curves are hidden, so only the measurement data
            // is added to the graph.
            this.FittingGraphViewModel.CompositeMeasurements.LoadRemTargetMatchModel(this._dataModel, true);
        }
    }
}
