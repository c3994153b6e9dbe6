/*
 * Fine-tuning view model for audio streaming, exported as a non-shared MEF part so that each
 * import gets its own instance. It builds on the shared fine-tuning view model and supplies the
 * streaming adjustment settings and the streaming MECO source. It also owns a demo-mode child view
 * model, which is activated and deactivated with it. The three navigation commands follow one
 * pattern: record the toggle for tracking, store the chosen view as a hidden user preference,
 * commit the preferences, navigate, then raise the integrated navigation change events.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using PRINOZO.Common.EAModel;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AudioStreamingFineTuningViewModel : FittingViews.FineTuning.FineTuningViewModel
    {
        private readonly ProFit.Framework.Preferences.UserPreferencesLogicCore.HiddenUserPreferencesFacade _hiddenUserPrefs = new ProFit.Framework.Preferences.UserPreferencesLogicCore.HiddenUserPreferencesFacade();

        [ImportingConstructor]
        public AudioStreamingFineTuningViewModel(FineTuning.IVisualCuesMediatorService visualCuesMediatorService, IFittingViewModelContext context):base(visualCuesMediatorService, context, new AudioStreamingFineTuningAdjustmentSettings(context), true)
        {
            // The demo child uses FittingDataManager.AudioStreamingDemoManager and the context's
            // navigation services. It stays detached from manager events until SetActive runs.
            this.DemoModeViewModel= new AudioStreamingDemoModeViewModel(this.ViewModelContext.NavigationServices, FittingDataManager.AudioStreamingDemoManager);
        }


        public AudioStreamingDemoModeViewModel DemoModeViewModel { get; }

        protected override MecoModelInputSource GetModelInputSource()
        {
            return MecoModelInputSource.Streaming;
        }

        protected override DelegateCommand CreateNavigateToQuickFitCommand()
        {
            return new DelegateCommand(obj =>
            {
                ProFit.DataTracking.TrackData.TrackQuickFitFTToggle(true, true);
                // The preference is committed at once rather than left pending, and this happens
                // before the navigation command executes.
                _hiddenUserPrefs.DefaultStreamingIsQuickFit = true;
                ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                this.ViewModelContext.NavigationServices.NavigateToAudioStreamingQuickFit.Execute(null);
                this.FireIntegratedNavigationPropertyChangedEvents();
            });
        }

        /// <summary>
        /// The left mode button switches to the tables layout, so it clears the sliders default.
        /// The right button below does the opposite and passes false as the tracking call's first
        /// argument.
        /// </summary>
        protected override DelegateCommand CreateLeftModeButtonCommand()
        {
            return new DelegateCommand(obj =>
            {
                ProFit.DataTracking.TrackData.TrackFineTuningModeToggle(true, true);
                _hiddenUserPrefs.DefaultStreamingFineTuningSlidersView = false;
                ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                this.ViewModelContext.NavigationServices.NavigateToAudioStreamingFineTuningTables.Execute(null);
                this.FireIntegratedNavigationPropertyChangedEvents();
            });
        }

        protected override DelegateCommand CreateRightModeButtonCommand()
        {
            return new DelegateCommand(obj =>
            {
                ProFit.DataTracking.TrackData.TrackFineTuningModeToggle(false, true);
                _hiddenUserPrefs.DefaultStreamingFineTuningSlidersView = true;
                ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                this.ViewModelContext.NavigationServices.NavigateToAudioStreamingFineTuningSliders.Execute(null);
                this.FireIntegratedNavigationPropertyChangedEvents();
            });
        }

        /// <summary>
        /// The base is activated first and the demo child after it. SetInactive reverses the order,
        /// so the child detaches from the manager before the base deactivates.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            DemoModeViewModel.SetActive();
        }

        protected override void SetInactive()
        {
            DemoModeViewModel.SetInactive();
            base.SetInactive();
        }
    }
}
