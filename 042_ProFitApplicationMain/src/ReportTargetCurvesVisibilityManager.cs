/*
 * Controls the target curves on a fitting report graph with one real-time rule and sends the loud,
 * soft and average results to a target updates client. The constructor stores its inputs, builds
 * the rule and runs it. Dispose clears the client and then calls the base cleanup.
 */
namespace ProFit.Application.Main
{
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.RealTimeCapture;

    /// <summary>
    /// Implementation of CurvesVisibilityManager for SPL fitting graph target curves.
    /// </summary>
    public class ReportTargetCurvesVisibilityManager : CurvesVisibilityManager
        , ITargetCurvesVisibilityManager
    {
        #region Fields

        private ITargetCurvesVisibilityUpdatesClient _UpdatesClient;
        private RealTimePresentationMediator _RealTimePresentationMediator;
        private IFittingInstrument _FittingInstrument;
        private bool _onFittingReport;

        #endregion



        #region Construction / Initialization / Destruction

        /// <summary>
        /// The mediator must not be null, because the real-time handler subscribes to its events
        /// when it is built.
        /// </summary>
        public ReportTargetCurvesVisibilityManager(
            ITargetCurvesVisibilityUpdatesClient updatesClient,
            RealTimePresentationMediator realTimePresentationMediator,
            IFittingInstrument fi,
            bool onFittingReport)
        {
            _UpdatesClient = updatesClient;
            _RealTimePresentationMediator = realTimePresentationMediator;
            _FittingInstrument = fi;
            // If this flag is true, the real-time handler ignores the real-time view and returns
            // the user-preference votes for loud, soft and average. Example: a loud target level
            // of -1 then hides loud.
            _onFittingReport = onFittingReport;

            RefreshRules();

            RunAllHandlers();
        }

        public override void Dispose()
        {
            // The client is released first, so no setter may run after this point.
            _UpdatesClient = null;

            base.Dispose();
        }

        public void RefreshRules()
        {
            // Removes the old rules, so calling this again rebuilds with a single handler.
            RemoveAllHandlers();

            // Real-Time, sans Sound Analysis

            AddHandler(
                   new CurveVisibilityRealTimeHandler(_RealTimePresentationMediator, _FittingInstrument, _onFittingReport),
                   VisibilityHandlerType.SimpleVote);

        }
        #endregion

        #region Implementation of CurvesVisibilityManager

        protected override bool LoudCurveVisible
        {
            set
            {
                _UpdatesClient.SetLoudVisibility(value);
            }
        }

        protected override bool SoftCurveVisible
        {
            set
            {
                _UpdatesClient.SetSoftVisibility(value);
            }
        }

        protected override bool AverageCurveVisible
        {
            set
            {
                // Only three curves are forwarded; this manager sends no max output value.
                _UpdatesClient.SetAverageVisibility(value);
            }
        }
        #endregion

    }
}
