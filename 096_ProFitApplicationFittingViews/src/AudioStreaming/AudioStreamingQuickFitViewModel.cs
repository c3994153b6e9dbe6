/*
 * Supplies the audio streaming quick-fit screen as a MEF part, building on the shared quick-fit
 * view model with streaming adjustment settings and an embedded demo-mode view model. The demo
 * model follows the screen's activation: it is switched on after the base and off before it.
 * Moving to fine tuning records that choice in hidden preferences, commits it, and then opens
 * either the sliders or the tables fine-tuning screen.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AudioStreaming;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.QuickFit;
using ProFit.Framework.Communications;
using ProFit.Framework.Undo;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Components;
using PRINOZO.App.HearingAid;
using ProFit.DataTracking;
using PRINOZO.App.Resources.Main;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.Resources;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so each consumer gets its own
    /// view model and its own demo model.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class AudioStreamingQuickFitViewModel : QuickFitViewModel
    {
        private readonly HiddenUserPreferencesFacade _hiddenUserPrefs =
            new HiddenUserPreferencesFacade();        

        /// <summary>
        /// MEF supplies the context and the visual-cues service, and the base also receives
        /// adjustment settings built from that same context.
        /// </summary>
        [ImportingConstructor]
        public AudioStreamingQuickFitViewModel(
            IFittingViewModelContext context, FineTuning.IVisualCuesMediatorService visualCuesMediatorService)
            : base(
                context, visualCuesMediatorService,
                new AudioStreamingQuickFitAdjustmentSettings(context), true)
        {
            // Built in the constructor body because ViewModelContext and FittingDataManager come
            // from the base and are only usable after base construction.
            DemoModeViewModel = new AudioStreamingDemoModeViewModel(
                ViewModelContext.NavigationServices, FittingDataManager.AudioStreamingDemoManager);
        }

        public AudioStreamingDemoModeViewModel DemoModeViewModel { get; }

        /// <summary>
        /// This screen always reports that the current memory is not set to music.
        /// </summary>
        public override bool IsCurrentMemorySetToMusic => false;

        protected override ICommand CreateNavToFineTuningCommand()
        {
            return new DelegateCommand(obj =>
            {
                TrackData.TrackFineTuningModeToggle(fineTune: true, fromMyFit: true);

                // Records that fine tuning, not quick fit, was last chosen, and commits pending
                // preference updates before navigation leaves the screen.
                _hiddenUserPrefs.DefaultStreamingIsQuickFit = false;
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);

                // The hidden preference picks which fine-tuning layout opens: true goes to
                // sliders, false to tables.
                if (_hiddenUserPrefs.DefaultStreamingFineTuningSlidersView)
                {
                    ViewModelContext.NavigationServices.NavigateToAudioStreamingFineTuningSliders.Execute(null);
                }
                else
                {
                    ViewModelContext.NavigationServices.NavigateToAudioStreamingFineTuningTables.Execute(null);
                }
                FireAlwaysTrueFalsePropertyChangedEvents();
            });
        }

        protected override void SetActive()
        {
            base.SetActive();
            DemoModeViewModel.SetActive();
        }

        /// <summary>
        /// Deactivation runs in the reverse order of SetActive, so the demo model is switched off
        /// before the base screen.
        /// </summary>
        protected override void SetInactive()
        {
            DemoModeViewModel.SetInactive();
            base.SetInactive();
        }
    }
}
