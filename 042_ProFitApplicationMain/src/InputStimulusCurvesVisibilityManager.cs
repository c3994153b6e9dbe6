/*
 * Builds the visibility rules for the SPL graph curves shown with an input stimulus and sends the
 * loud, soft, average and multicurve results to an updates client. The constructor stores its
 * collaborators, builds the rules with RefreshRules and then calls RunAllHandlers. The protected
 * setters are the only way values reach the client. RefreshRules is public, so the rule set can be
 * rebuilt later.
 */
namespace ProFit.Application.Main
{
using ProFit.Application.GlobalViews;
using ProFit.Application.MVC;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.RealTimeCapture;

    /// <summary>
    /// CurvesVisibilityManager implementation that houses the state of all curves on
    /// the spl graph.
    /// </summary>
    public class InputStimulusCurvesVisibilityManager : CurvesVisibilityManager, IInputStimulusCurvesVisibilityManager
    {
        #region Fields

        /// <summary>
        /// Every setter below dereferences this client, so it must be non-null whenever a setter is
        /// reached.
        /// </summary>
        private IInputStimulusCurvesVisibilityUpdatesClient _UpdatesClient;
        private readonly RealTimePresentationMediator _RealTimePresentationMediator;
        private readonly GraphDisplayModeMediator _GraphDisplayModeMediator;
        private readonly IFittingInstrument _FittingInstrument;

        #endregion

        #region Construction / Initialization / Destruction

        // Prohibit direct construction
        private InputStimulusCurvesVisibilityManager()
        { }

        public InputStimulusCurvesVisibilityManager(
            IInputStimulusCurvesVisibilityUpdatesClient updatesClient,
            RealTimePresentationMediator realTimePresentationMediator,
            GraphDisplayModeMediator graphDisplayModeMediator,
            IFittingInstrument fi)
        {
            _UpdatesClient = updatesClient;
            _RealTimePresentationMediator = realTimePresentationMediator;
            _GraphDisplayModeMediator = graphDisplayModeMediator;
            _FittingInstrument = fi;

            // The rules are built before RunAllHandlers, so the first run sees the full handler
            // set.
            RefreshRules();

            RunAllHandlers();
        }

        public void RefreshRules()
        {
            // Clears the earlier handlers, so a repeated call rebuilds the set instead of adding
            // duplicates.
            RemoveAllHandlers();

            // A null mediator selects the user-preferences handler, whose multicurve vote is
            // always true. Otherwise the real-time handler is used with the report flag set to
            // false. Example: if the real-time view is presented and average targets are shown,
            // its multicurve vote is !true && true, which is false.
            if (_RealTimePresentationMediator == null)
            {
                // TargetAndResponseCurvesVisibilityManager (Developer, Chart Screen, etc)
                AddHandler(
                    new CurveVisibilityUserPreferencesHandler(_FittingInstrument),
                    VisibilityHandlerType.SimpleVote);
            }
            else
            {
                // Real-Time, sans Sound Analysis
                AddHandler(
                    new CurveVisibilityRealTimeHandler(_RealTimePresentationMediator, _FittingInstrument, false),
                    VisibilityHandlerType.SimpleVote);
            }

            // IsInFitting is read only here. The input stimulus handler is therefore added or left
            // out at build time, and stays that way until RefreshRules runs again.
            if (CurrentViewManager.Instance.IsInFitting)
            {
                // Input Stimulus Curve
                AddHandler(
                    new CurveVisibilityInputStimulusVisibilityHandler(_GraphDisplayModeMediator),
                    VisibilityHandlerType.SimpleVote);
            }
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
                _UpdatesClient.SetAverageVisibility(value);
            }
        }

        protected override bool MulticurveVisible
        {
            set
            {
                // Only this manager of the target and response ones forwards a multicurve value.
                _UpdatesClient.SetMulticurveVisibility(value);
            }
        }

        #endregion
    }
}
