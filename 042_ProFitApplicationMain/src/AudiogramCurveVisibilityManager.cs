using System;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Determines the visibility of the audiogram curve types in the big audiogram.
    /// </summary>
    public class AudiogramCurveVisibilityManager : CurvesVisibilityManager, IVisibilityManager, IDisposable
    {
        /// <summary>
        /// Shows the gain/output rule and the real-time rule on the big audiogram.
        /// </summary>
        private GraphDisplayModeMediator _GraphDisplayModeMediator;
        private IAudiogramCurvesVisibilityUpdatesClient _UpdatesClient;
        private RealTimePresentationMediator _RealTimePresentationMediator;
        private readonly IFittingInstrument _FittingInstrument;
        private readonly bool _onFittingReport;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="updatesClient">The client to be updated</param>
        /// <param name="graphDisplayModeMediator">Used to make decisions on visibility.</param>
        /// <param name="realTimePresentationMediator">Used to make decisions on visibility.</param>
        /// <param name="fi">Passed to CurveVisibilityRealTimeHandler.</param>
        /// <param name="onFittingReport">Whether the audiogram is shown on the fitting report.</param>
        public AudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, GraphDisplayModeMediator graphDisplayModeMediator, RealTimePresentationMediator realTimePresentationMediator, IFittingInstrument fi, bool onFittingReport)
        {
            _GraphDisplayModeMediator = graphDisplayModeMediator;
            _UpdatesClient = updatesClient;
            _RealTimePresentationMediator = realTimePresentationMediator;
            _FittingInstrument = fi;
            _onFittingReport = onFittingReport;

            // Handlers must be registered before the first run, or every curve would get the
            // all-true default.
            RefreshRules();

            // Pushes an initial state to the client, because the handlers only raise events on
            // later changes.
            RunAllHandlers();
        }

        /// <summary>
        /// Sets threshold curve visibility.
        /// </summary>
        protected override bool ThresholdCurveVisible
        {
            // Only the threshold setter is overridden here; the other curve values computed by the
            // base are discarded.
            set { _UpdatesClient.SetThresholdCurveVisible(value); }
        }

        /// <summary>
        /// Clears the old visibility rules and adds the ones for the view.
        /// </summary>
        public void RefreshRules()
        {
            RemoveAllHandlers();

            AddHandler(new CurveVisibilityGainOutputHandler(_GraphDisplayModeMediator), CurvesVisibilityManager.VisibilityHandlerType.SimpleVote);
            AddHandler(new CurveVisibilityRealTimeHandler(_RealTimePresentationMediator, _FittingInstrument, _onFittingReport), CurvesVisibilityManager.VisibilityHandlerType.SimpleVote);
        }

        /// <summary>
        /// Disposes object.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are removed before the client is dropped; a late VisibleChanged would
            // otherwise reach a null client.
            base.Dispose();
            _UpdatesClient = null;
        }
    }
}
