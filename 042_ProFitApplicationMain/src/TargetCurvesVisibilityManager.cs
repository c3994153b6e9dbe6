/*
 * Builds the voting rules for the SPL graph's target curves and sends the loud, soft and average
 * results to a target updates client. The rules depend on context. The user-preferences rule is
 * used when no real-time mediator is given, and the real-time rule otherwise. The two autofit
 * rules are always added. The multicurve rule is added only inside fitting and outside a report.
 * The constructor builds the rules and then runs them, and RefreshRules can be called again to
 * rebuild them.
 */
using System;

namespace ProFit.Application.Main
{
    using ProFit.Application.FittingViews.FittingGraphs;
    using ProFit.Application.MVC;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.Main.RealTimeCapture;

    /// <summary>
    /// Implementation of CurvesVisibilityManager for SPL fitting graph target curves.
    /// </summary>
    public class TargetCurvesVisibilityManager : CurvesVisibilityManager, ITargetCurvesVisibilityManager
    {
        #region Fields

        private readonly ITargetCurvesVisibilityUpdatesClient _updatesClient;
        private readonly RealTimePresentationMediator _realTimePresentationMediator;
        private readonly GraphDisplayModeMediator _graphDisplayModeMediator;
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Passed to the real-time and autofit handlers. It also keeps the multicurve rule off
        /// report graphs.
        /// </summary>
        private readonly bool _onFittingReport;

        #endregion

        #region Construction / Initialization / Destruction

        // Prohibit direct construction
        private TargetCurvesVisibilityManager()
        { }

        public TargetCurvesVisibilityManager(
            ITargetCurvesVisibilityUpdatesClient updatesClient,
            RealTimePresentationMediator realTimePresentationMediator,
            GraphDisplayModeMediator graphDisplayModeMediator,
            IFittingInstrument fi, bool onFittingReport)
        {
            _updatesClient = updatesClient;
            _realTimePresentationMediator = realTimePresentationMediator;
            _graphDisplayModeMediator = graphDisplayModeMediator;
            _fittingInstrument = fi;
            _onFittingReport = onFittingReport;

            // The rules are built before RunAllHandlers, so the first run uses the full set.
            RefreshRules();

            RunAllHandlers();
        }

        public void RefreshRules()
        {
            RemoveAllHandlers();

            // A null mediator selects the user-preferences handler. Example: a loud target level
            // of -1 gives a loud vote of false there.
            if (_realTimePresentationMediator == null)
            {
                // TargetAndResponseCurvesVisibilityManager (Developer, Chart Screen, etc)
                AddHandler(
                    new CurveVisibilityUserPreferencesHandler(_fittingInstrument),
                    VisibilityHandlerType.SimpleVote);
            }
            else
            {
                // Real-Time, sans Sound Analysis
                AddHandler(
                    new CurveVisibilityRealTimeHandler(_realTimePresentationMediator, _fittingInstrument, _onFittingReport),
                    VisibilityHandlerType.SimpleVote);
            }

            // Autofit
            AddHandler(
                new CurveVisibilityAutoFitHandler(_onFittingReport),
                VisibilityHandlerType.SimpleVote);

            // Autofit target button has priority for average curve
            AddHandler(
                new CurveVisibilityAutoFitAverageOverrideHandler(_onFittingReport),
                VisibilityHandlerType.OverridingTrueOnly);

            // IsInFitting and the report flag are checked only when the rules are built. While
            // multicurve is showing, this handler votes false for loud, soft and average.
            if (CurrentViewManager.Instance.IsInFitting && !_onFittingReport)
            {
                // Multicurve
                AddHandler(
                    new CurveVisibilityMultiCurveHandler(_graphDisplayModeMediator),
                    VisibilityHandlerType.SimpleVote);

            }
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
        #endregion

        #region IDisposable members

        public override void Dispose()
        {
            // Only the base cleanup runs here, because this class makes no event subscriptions of
            // its own.
            base.Dispose();
        }

        #endregion
    }
}
