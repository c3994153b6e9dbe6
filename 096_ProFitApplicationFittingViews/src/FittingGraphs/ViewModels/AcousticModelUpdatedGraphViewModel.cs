/*
 * Builds two frequency-response curves for one fitting side from that side's acoustic model update
 * manager, along with their legend texts and two flags that control the legend and a
 * no-update-needed notice. RefreshPoints reads the manager's optimization type and current state
 * and decides which stored average responses become the delta and reference curves. It then
 * chooses each legend text from the optimization type and from which curves are present. SetActive
 * refreshes once and then subscribes to the manager's CurrentStateUpdated event, so later state
 * changes refresh again; SetInactive removes that subscription. Side must be imported before
 * activation, because every refresh finds the manager through Instruments[Side].
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFitStringEnums;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using static ProFit.Framework.Utils.NGExtensions;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    /// <summary>
    /// Non-shared creation gives each importer its own instance, so graphs for different sides keep
    /// separate Side values and curve state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AcousticModelUpdatedGraphViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Controls whether the retrieved-session flag is read: inside a report scope it is
        /// ignored, and the curves follow the manager's current state.
        /// </summary>
        private readonly ReportScopeProvider _reportScope;
        SortedList<int, double> _deltaAdjustmentCurve;
        string _deltaCurveLegendText;
        bool _isAcousticModelUpdated;
        SortedList<int, double> _referenceAdjustmentCurve;
        string _referenceCurveLegendText;
        bool _showLegend;

        [ImportingConstructor]
        public AcousticModelUpdatedGraphViewModel(IFittingViewModelContext context, ReportScopeProvider reportScope)
            : base(context)
        {
            _reportScope = reportScope;
        }

        /// <summary>
        /// MEF sets this after construction; RefreshPoints, SetActive and SetInactive all index
        /// Instruments with it, so it must be set before activation.
        /// </summary>
        [Import]
        public FittingSide Side { get; set; }

        public FittingGraphViewModel FittingGraphViewModel { get; set; }

        /// <summary>
        /// True only when the manager reports no update and the type is OptimizeNoChange; every
        /// other type gives false, even without an update.
        /// </summary>
        public bool ShowNoUpdateNeeded
        {
            get { return _isAcousticModelUpdated; }
            private set { this.SetProperty(ref _isAcousticModelUpdated, value); }
        }

        /// <summary>
        /// RefreshPoints sets this to true only for OptimizeReceiverResponseRetest; a value written
        /// through the public setter lasts until the next refresh.
        /// </summary>
        public bool ShowLegend
        {
            get { return _showLegend; }
            set { this.SetProperty(ref _showLegend, value); }
        }

        /// <summary>
        /// Null when no delta curve applies in the current state; otherwise it is built by
        /// ToSortedList from one of the manager's average responses.
        /// </summary>
        public SortedList<int, double> DeltaAdjustmentCurve
        {
            get { return _deltaAdjustmentCurve; }
            private set { this.SetProperty(ref _deltaAdjustmentCurve, value); }
        }

        /// <summary>
        /// After a refresh this is an empty string whenever DeltaAdjustmentCurve is null; when a
        /// curve is present it can still be null for types that have no legend.
        /// </summary>
        public string DeltaCurveLegendText
        {
            get { return _deltaCurveLegendText; }
            set { this.SetProperty(ref _deltaCurveLegendText, value); }
        }

        /// <summary>
        /// Null when the state shows no reference curve, and also in the Measured state for types
        /// other than retest.
        /// </summary>
        public SortedList<int, double> ReferenceAdjustmentCurve
        {
            get { return _referenceAdjustmentCurve; }
            private set { this.SetProperty(ref _referenceAdjustmentCurve, value); }
        }

        public string ReferenceCurveLegendText
        {
            get { return _referenceCurveLegendText; }
            private set { this.SetProperty(ref _referenceCurveLegendText, value); }
        }

        /// <summary>
        /// Recomputes both curves and all legend texts from scratch on each call, reading the
        /// manager again each time instead of keeping earlier values.
        /// </summary>
        protected void RefreshPoints()
        {
            // Every value below, including the switches on type and state, comes from this one
            // manager.
            AcousticModelUpdateDataManager acousticModelUpdateDataManager = Instruments[Side].AcousticOptionSideManager.AcousticModelUpdateManager;

            ShowNoUpdateNeeded = !acousticModelUpdateDataManager.HasUpdate &&
                                 acousticModelUpdateDataManager.AcousticModelUpdateType ==
                                 AcousticModelOptimizationType.OptimizeNoChange;

            // Three legend candidates are chosen by type up front and reused after the state
            // switch; OptimizeReceiverResponseRetest is the only type that selects a string for
            // all three.
            string deltaCurveLegendTextWhenNoneUpdated;
            switch (acousticModelUpdateDataManager.AcousticModelUpdateType)
            {
                case AcousticModelOptimizationType.OptimizeBoth:
                    deltaCurveLegendTextWhenNoneUpdated = null;
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponse:
                    deltaCurveLegendTextWhenNoneUpdated = null;
                    break;
                case AcousticModelOptimizationType.OptimizeNoChange:
                    deltaCurveLegendTextWhenNoneUpdated = UITranslator.GetString(ProFitStringKeys.Optimized_Model_No_Changes_Delta_Response);
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponseRetest:
                    deltaCurveLegendTextWhenNoneUpdated = UITranslator.GetString(ProFitStringKeys.Optimized_Model_No_Changes_Delta_Response);
                    break;
                default:
                    deltaCurveLegendTextWhenNoneUpdated = null;
                    break;
            }

            string refCurveLegendText;
            switch (acousticModelUpdateDataManager.AcousticModelUpdateType)
            {
                case AcousticModelOptimizationType.OptimizeBoth:
                    refCurveLegendText = null;
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponse:
                    refCurveLegendText = null;
                    break;
                case AcousticModelOptimizationType.OptimizeNoChange:
                    refCurveLegendText = UITranslator.GetString(ProFitStringKeys.Optimized_Model_No_Changes_Reference_Response);
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponseRetest:
                    refCurveLegendText = UITranslator.GetString(ProFitStringKeys.CurveLegend_TestGainResponse);
                    break;
                default:
                    refCurveLegendText = null;
                    break;
            }

            string deltaCurveLegendText;
            switch (acousticModelUpdateDataManager.AcousticModelUpdateType)
            {
                case AcousticModelOptimizationType.OptimizeBoth:
                    deltaCurveLegendText = null;
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponse:
                    deltaCurveLegendText = null;
                    break;
                case AcousticModelOptimizationType.OptimizeNoChange:
                    deltaCurveLegendText = null;
                    break;
                case AcousticModelOptimizationType.OptimizeReceiverResponseRetest:
                    deltaCurveLegendText = UITranslator.GetString(ProFitStringKeys.CurveLegend_DesiredGainChanges);
                    break;
                default:
                    deltaCurveLegendText = null;
                    break;
            }

            // The retest type turns on the legend, and it is the only type for which the
            // retrieved-session flag can hide the curves.
            bool isFlatnessSelected = acousticModelUpdateDataManager.AcousticModelUpdateType ==
                                      AcousticModelOptimizationType.OptimizeReceiverResponseRetest;

            // Stays false inside a report scope or for any other type, so those cases show the
            // manager's current state.
            bool isDataFromRetrievedSession = false;
            if (isFlatnessSelected && !_reportScope.IsReportScope)
            {
                isDataFromRetrievedSession = acousticModelUpdateDataManager.IsDataFromRetrievedSession;
            }

            ShowLegend = isFlatnessSelected;

            // Data from a retrieved session shows no graphs.
            AcousticModelUpdateDataState currentState = isDataFromRetrievedSession ?
                                                            AcousticModelUpdateDataState.None :
                                                            acousticModelUpdateDataManager.CurrentState;

            // A state that matches no case below leaves both curves as they were after the
            // previous refresh.
            switch (currentState)
            {
                case AcousticModelUpdateDataState.None:
                    // No state set; no graphs shown.
                    DeltaAdjustmentCurve = null;
                    ReferenceAdjustmentCurve = null;
                    break;
                case AcousticModelUpdateDataState.OriginalCached:
                    // No graphs shown.
                    DeltaAdjustmentCurve = null;
                    ReferenceAdjustmentCurve = null;
                    break;
                // Example: in the Measured state with the retest type, the pre-adjustment response
                // becomes the reference curve and no delta curve is drawn. With any other type,
                // the pre-adjustment response is the delta curve and the original response is the
                // reference.
                case AcousticModelUpdateDataState.Measured:
                    if (acousticModelUpdateDataManager.AcousticModelUpdateType == AcousticModelOptimizationType.OptimizeReceiverResponseRetest)
                    {
                        ReferenceAdjustmentCurve = acousticModelUpdateDataManager.PreAdjustmentAverageResponse.ToSortedList();
                        DeltaAdjustmentCurve = null;
                    }
                    else
                    {
                        DeltaAdjustmentCurve = acousticModelUpdateDataManager.PreAdjustmentAverageResponse.ToSortedList();
                        ReferenceAdjustmentCurve = acousticModelUpdateDataManager.OriginalAverageResponse.ToSortedList();
                    }
                    break;
                case AcousticModelUpdateDataState.MeasuredWithNoUpdate:
                    // No reference curve.
                    DeltaAdjustmentCurve = acousticModelUpdateDataManager.PreAdjustmentAverageResponse.ToSortedList();
                    ReferenceAdjustmentCurve = null;
                    break;
                case AcousticModelUpdateDataState.MeasuredAndMatched:
                    // Post = Measured, Pre = Original.  We want the reference curve displayed.
                    DeltaAdjustmentCurve = acousticModelUpdateDataManager.PostAdjustmentAverageResponse.ToSortedList();
                    DeltaCurveLegendText = deltaCurveLegendText;
                    ReferenceAdjustmentCurve = acousticModelUpdateDataManager.PreAdjustmentAverageResponse.ToSortedList();
                    ReferenceCurveLegendText = refCurveLegendText;
                    break;
            }

            // Runs after the state switch for every state, so the legend texts chosen here are
            // final, even where the MeasuredAndMatched case already assigned them. Example:
            // OptimizeNoChange in state MeasuredWithNoUpdate gives the delta curve the no-changes
            // reference-response text.
            if (DeltaAdjustmentCurve != null)
            {
                string curveLegendString;
                switch (acousticModelUpdateDataManager.AcousticModelUpdateType)
                {
                    case AcousticModelOptimizationType.OptimizeNoChange:
                        curveLegendString = refCurveLegendText;
                        break;
                    case AcousticModelOptimizationType.OptimizeReceiverResponseRetest:
                        curveLegendString = deltaCurveLegendText;
                        break;
                    default:
                        // OptimizeBoth, OptimizeReceiverResponse and unlisted types land here with
                        // a null candidate, so a present delta curve gets a null legend.
                        curveLegendString = deltaCurveLegendTextWhenNoneUpdated;
                        break;
                }
                DeltaCurveLegendText = curveLegendString;
            }
            else
            {
                // An absent curve gets an empty legend string, while a present curve can still get
                // null.
                DeltaCurveLegendText = "";
            }

            if (ReferenceAdjustmentCurve != null)
            {
                string curveLegendString;
                switch (acousticModelUpdateDataManager.AcousticModelUpdateType)
                {
                    // For OptimizeNoChange the reference curve takes the delta-response text, the
                    // reverse of the pairing in the delta block above.
                    case AcousticModelOptimizationType.OptimizeNoChange:
                        curveLegendString = deltaCurveLegendTextWhenNoneUpdated;
                        break;
                    case AcousticModelOptimizationType.OptimizeReceiverResponseRetest:
                        curveLegendString = refCurveLegendText;
                        break;
                    default:
                        curveLegendString = deltaCurveLegendTextWhenNoneUpdated;
                        break;
                }
                ReferenceCurveLegendText = curveLegendString;
            }
            else
            {
                ReferenceCurveLegendText = "";
            }
        }

        /// <summary>
        /// Refreshes before subscribing, so the graph shows current data on activation without
        /// waiting for a state change.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            RefreshPoints();

            // Each activation adds the handler again, so this must stay paired with the removal in
            // SetInactive; otherwise one event would trigger several refreshes.
            Instruments[Side].AcousticOptionSideManager.AcousticModelUpdateManager.CurrentStateUpdated += AcousticModelUpdateManager_CurrentStateUpdated;
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Resolves the manager through Instruments[Side] again, so Side must not change while
            // active, or the removal would target another manager and leave the handler attached.
            Instruments[Side].AcousticOptionSideManager.AcousticModelUpdateManager.CurrentStateUpdated -= AcousticModelUpdateManager_CurrentStateUpdated;
        }

        /// <summary>
        /// Ignores sender and arguments and rebuilds the whole graph state on each state change.
        /// </summary>
        private void AcousticModelUpdateManager_CurrentStateUpdated(object sender, System.EventArgs e)
        {
            RefreshPoints();
        }
    }
}
