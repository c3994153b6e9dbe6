/*
 * Controls the response curves on a fitting report graph with a single rule, a real-time handler
 * built with the caller's report flag. It writes the loud, soft, average and max output results to
 * an updates client. The constructor stores its inputs, builds the rule and runs the handlers.
 * Dispose drops the client before the base cleanup.
 */
namespace ProFit.Application.Main
{
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.RealTimeCapture;

    /// <summary>
    /// Implementation of CurvesVisibilityManager for SPL fitting graph response curves.
    /// </summary>
    internal class ReportResponseCurvesVisibilityManager : CurvesVisibilityManager, IResponseCurvesVisibilityManager
    {
        #region Fields

        private IResponseCurvesVisibilityUpdatesClient _updatesClient;
        private RealTimePresentationMediator _RealTimePresentationMediator;
        private IFittingInstrument _FittingInstrument;
        private bool _onFittingReport;

        #endregion

        #region Construction / Initialization / Destruction

        /// <summary>
        /// The mediator must be non-null, because the real-time handler's constructor subscribes to
        /// its events.
        /// </summary>
        public ReportResponseCurvesVisibilityManager(
            IResponseCurvesVisibilityUpdatesClient updatesClient,
            RealTimePresentationMediator realTimePresentationMediator,
            IFittingInstrument fi,
            bool onFittingReport)
        {
            _updatesClient = updatesClient;
            _RealTimePresentationMediator = realTimePresentationMediator;
            _FittingInstrument = fi;
            // When this is true, the real-time handler returns the user-preference result for
            // loud, soft, average, max output and threshold. Example: a soft target level of -1
            // then gives false for soft.
            _onFittingReport = onFittingReport;

            RefreshRules();

            RunAllHandlers();
        }

        public override void Dispose()
        {
            // After this the setters have no client, so none may be reached once Dispose has run.
            _updatesClient = null;

            base.Dispose();
        }

        public void RefreshRules()
        {
            // Clears the earlier handlers so that only the one below is left after a rebuild.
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
                _updatesClient.SetLoudVisibility(value);
            }
        }

        protected override bool SoftCurveVisible
        {
            set
            {
                _updatesClient.SetSoftVisibility(value);
            }
        }

        protected override bool AverageCurveVisible
        {
            set
            {
                _updatesClient.SetAverageVisibility(value);
            }
        }

        protected override bool MaxOutputCurveVisible
        {
            set
            {
                // Max output is forwarded here, unlike in the report target manager.
                _updatesClient.SetMaxOutputVisibility(value);
            }
        }
        #endregion

    }
}
