/*
 * Base class for response-curve managers. It registers three rules for one side: real-time,
 * memory-enabled and gain/output. It runs the visibility refresh again whenever the graph switches
 * gain display. Derived classes supply the setters, may add rules through OnAddHandlers, and call
 * RunAllHandlers themselves.
 */
using System;

namespace ProFit.Application.Main
{
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.MVC;

    /// <summary>
    /// Base class from CurvesVisibilityManager implementation that houses the state of all curves on
    /// the spl graph.
    /// </summary>
    public abstract class ResponseVisibilityManagerBase : CurvesVisibilityManager
    {
        #region Fields

        private readonly SideContext _sideContext;
        private readonly bool _onFittingReport;
        /// <summary>
        /// Kept so that Dispose unsubscribes from the same mediator instance it subscribed to.
        /// </summary>
        private readonly GraphDisplayModeMediator _graphDisplayModeMediator;

        #endregion

        #region Properties

        protected FittingModel FittingState { get; private set; }
        protected ProFitFittingController FittingController { get; private set; }

        #endregion

        #region Construction / Initialization / Destruction

        // Prohibit direct construction
        private ResponseVisibilityManagerBase()
        { }

        protected ResponseVisibilityManagerBase(
            FittingModel fittingState,
            ProFitFittingController fittingController,
            SideContext sideContext,
            bool onFittingReport)
        {
            FittingState = fittingState;
            FittingController = fittingController;
            _sideContext = sideContext;
            _onFittingReport = onFittingReport;
            // FittingController must be assigned first, because the mediator is read from it.
            _graphDisplayModeMediator = FittingController.GraphDisplayModeMediator;
            _graphDisplayModeMediator.ShowingGainChanged +=
                this.GraphDisplayModeMediator_ShowingGainChanged;

            // This runs before any derived constructor body, so an OnAddHandlers override cannot
            // rely on fields that the derived class sets.
            RefreshRules();
        }

        public void RefreshRules()
        {
            RemoveAllHandlers();

            // The instrument is picked by the side context's Side, so each side's manager follows
            // its own instrument.
            AddHandler(
                new CurveVisibilityRealTimeHandler(FittingController.RealTimePresentationMediator, FittingState.FittingDataManager.Instruments[_sideContext.Side], _onFittingReport),
                VisibilityHandlerType.SimpleVote);

            AddHandler(
                new CurveVisibilityMemoryEnabledHandler(_sideContext),
                VisibilityHandlerType.SimpleVote);

            // Gain/Output Shaped
            AddHandler(
               new CurveVisibilityGainOutputHandler(FittingController.GraphDisplayModeMediator),
                VisibilityHandlerType.SimpleVote);

            OnAddHandlers();
        }

        /// <summary>
        /// Called after the three base rules. It is empty by default.
        /// </summary>
        protected virtual void OnAddHandlers() { }

        #endregion

        #region Event handling

        private void GraphDisplayModeMediator_ShowingGainChanged(object sender, EventArgs e)
        {
            // A gain display switch runs the full visibility refresh but does not rebuild the
            // rules.
            this.RefreshVisibility();
        }

        #endregion

        public override void Dispose()
        {
            _graphDisplayModeMediator.ShowingGainChanged -=
                this.GraphDisplayModeMediator_ShowingGainChanged;

            base.Dispose();
        }
    }
}
