/*
 * Wraps one FittingDirector, chosen from the view type when the view is built, and forwards
 * showing, hiding, disposal and feature queries to it. When switching between two views whose
 * directors report the same FittingDirectorType, and that type is not Other, only the director's
 * light Show or Hide runs; otherwise ShowCompletely or HideCompletely runs. While shown, the view
 * listens for the session's pre-save-or-exit event. For the Audiometer type it runs the
 * controller's audiometer leave logic when leaving for another fitting view or when the session
 * closes.
 */
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Utils;
using System;
using System.Windows.Threading;

namespace ProFit.Application.Main
{
    /// <summary>
    /// ProFit Director View
    /// </summary>
    public class FittingDirectorView : AbstractFittingView, IDirector
    {
        #region Public Properties

        /// <summary>
        /// Exposes the same director that Show, Hide and SupportsFeature use; the backing field is
        /// readonly, so it is set once in the constructor and never replaced.
        /// </summary>
        internal FittingDirector Director { get { return _Director; } }

        #endregion
        #region Public Methods

        public FittingDirectorView(ProFitFittingController fittingController, FittingViewType viewType)
            : base(fittingController, viewType)
        {
            // Built before any other member can run, so the remaining methods read _Director
            // without a null check.
            _Director = CreateDirector();
        }

        /// <summary>
        /// Maps ViewType to a new director over the same controller. Some director classes serve
        /// several view types and receive ViewType to tell them apart: the two table types, the two
        /// user-control types and the four audio-streaming types. A view type not listed here falls
        /// through to the QuickFit director instead of failing.
        /// </summary>
        private FittingDirector CreateDirector()
        {
            var processController = (ProFitFittingController)Controller;

            switch (ViewType)
            {
                case FittingViewType.QuickFit:
                    return new WpfQuickFitPanelDirector(processController);
                case FittingViewType.FrequencyTranslation:
                    return new FrequencyTranslationPanelDirector(processController);
                case FittingViewType.ExperienceManager:
                    return new Directors.ExperienceManagerDirector(processController);
                case FittingViewType.Audiometer:
                    return new AudiometerDirector(processController);
                case FittingViewType.ExpertAssistant:
                    return new ExpertAssistantFormDirector(processController);
                case FittingViewType.Indicators:
                    return new IndicatorsPanelDirector(processController);
                case FittingViewType.Memories:
                    return new MemoriesPanelDirector(processController);
                case FittingViewType.FineTuning:
                    return new FineTuningPanelDirector(processController);
                case FittingViewType.ChannelTable:
                case FittingViewType.FrequencyTable:
                    return new FineTuningTablesPanelDirector(processController, ViewType);
                case FittingViewType.AcousticAnalyzer:
                    return new AcousticAnalyzerDirector(processController);
                case FittingViewType.FittingSummary:
                    return new FittingSummaryDirector(processController);
                case FittingViewType.SlotBasedAccessories:
                    return new SlotBasedAccessoriesDirector(processController);
                case FittingViewType.DataLogging:
                    return new DataLoggingDirector(processController);
                case FittingViewType.Tinnitus:
                    return new TinnitusAccordionDirector(processController);
                case FittingViewType.VerifyComfort:
                    return new VerifyComfortDirector(processController);
                case FittingViewType.FeedbackCanceller:
                    return new FeedbackCancellerDirector(processController);
                case FittingViewType.UserControls:
                case FittingViewType.AutomatedTestBoxControls:
                    return new UserControlsDirector(processController, ViewType);
                case FittingViewType.Cros:
                    return new CrosDirector(processController);
                case FittingViewType.RealTime:
                    return new RealTimeDirector(processController);
                case FittingViewType.HearingAidTest:
                    return new HearingAidTestDirector(processController);
                case FittingViewType.SelfCheck:
                    return new SelfCheckDirector(processController);
                case FittingViewType.TeleHear:
                    return new TeleHearDirector(processController);
                case FittingViewType.AudioStreamingSettings:
                case FittingViewType.AudioStreamingBluetoothDevices:
                case FittingViewType.AudioStreamingLEAudioBroadcasts:
                case FittingViewType.AudioStreamingLEAudioBroadcastPins:
                    return new AudioStreamingDirector(processController, ViewType);  
                case FittingViewType.LEAudioAccessories:
                    return new LEAudioAccessoriesDirector(processController);
                case FittingViewType.SessionNotes:
                    return new ProFit.Application.Main.Directors.Wpf.SessionNotesDirector(processController);
                case FittingViewType.AutoFit:
                    return new ProFit.Application.Main.Directors.Wpf.AutoFitDirector(processController);
                default:
                    return new WpfQuickFitPanelDirector(processController);
            }
        }

        #endregion

        #region Fitting view implementation


        public void Show(IView oldView)
        {
            // If we are showing a view type that is handled by the same director, no need to actually show it.
            // This method gets called when the color scheme is changed for example.
            if (IsCompatibleFittingDirectorView(oldView))
            {
                _Director.Show();
            }
            else
            {
                // Full show, used when the previous view is not compatible, for example a null
                // view or a director of another type.
                _Director.ShowCompletely();
                // The benchmark hook is queued on the current dispatcher at Loaded priority rather
                // than called inline, so it runs after the full show has returned.
                if (BenchmarkController.CheckRunBenchmarks())
                {
                    Action benchmarkAction = () => { BenchmarkController.OnQuickFitLoaded(_Director.Controller.CommServices.CommunicationsManager); };
                    Dispatcher
                        .CurrentDispatcher
                        .BeginInvoke(DispatcherPriority.Loaded, benchmarkAction);
                }
            }
            // Removing before adding keeps exactly one subscription when Show is called twice
            // without a Hide in between, as on a colour scheme change; removing a handler that is
            // not attached does nothing.
            AppController.Instance.SessionController.PreSaveOrExitSession -= SessionController_PreSaveOrExitSession;
            AppController.Instance.SessionController.PreSaveOrExitSession += SessionController_PreSaveOrExitSession;

        }

        

        public void Hide(IView newView)
        {
            // Runs before the director is hidden, and only when the next view is a fitting view;
            // SessionController_PreSaveOrExitSession covers leaving the audiometer by closing the
            // session.
            if (ViewType == FittingViewType.Audiometer && newView is IFittingView)
            {
                ((ProFitFittingController)Controller).DoAudiometerScreenLeaveLogic();
            }

            // If we are showing a view type that is handled by the same director, no need to actually hide it.
            // This method gets called when the color scheme is changed for example.
            if (IsCompatibleFittingDirectorView(newView))
            {
                _Director.Hide();
            }
            else
            {
                _Director.HideCompletely();
            }

            // Detached so a hidden view no longer reacts to session save or exit; the next Show
            // attaches it again.
            AppController.Instance.SessionController.PreSaveOrExitSession -= SessionController_PreSaveOrExitSession;
        }

        public override void Dispose()
        {
            // The director is disposed before the base view.
            _Director.Dispose();
            base.Dispose();
        }

        #endregion

        private void SessionController_PreSaveOrExitSession(object sender, bool sessionClosing)
        {
            // When sessionClosing is false, or the view is not the Audiometer, nothing happens.
            if (sessionClosing && ViewType == FittingViewType.Audiometer)
            {
                ((ProFitFittingController)Controller).DoAudiometerScreenLeaveLogic();
            }
        }

        /// <summary>
        /// True only when view is another FittingDirectorView whose director is set and has the
        /// same FittingDirectorType as this one, and that type is not Other. A null view or a view
        /// of another class gives false, because the as-cast yields null. Two directors of type
        /// Other are never treated as compatible.
        /// </summary>
        private bool IsCompatibleFittingDirectorView(IView view)
        {
            var oldFittingDirectorView = view as FittingDirectorView;
            if (oldFittingDirectorView is null)
            {
                // Not a valid old view.
                return false;
            }

            var oldDirector = oldFittingDirectorView._Director;

            return _Director.FittingDirectorType != FittingDirectorType.Other
                    && oldDirector is not null
                    && _Director.FittingDirectorType == oldDirector.FittingDirectorType;
        }

        /// <summary>
        /// Compares against ViewType only when given a FittingViewType; any other object, including
        /// null, gives false.
        /// </summary>
        public override bool IsViewType(object type)
        {
            if (type is FittingViewType)
            {
                FittingViewType fittingViewType = (FittingViewType)type;
                return ViewType == fittingViewType;
            }
            return false;
        }

        public override bool SupportsFeature(FittingFeatures feature)
        {
            // The answer comes from the director chosen in CreateDirector, not from the view type
            // directly.
            return _Director.IsFeatureAvailable(feature);
        }

        private readonly FittingDirector _Director;
    }
}
