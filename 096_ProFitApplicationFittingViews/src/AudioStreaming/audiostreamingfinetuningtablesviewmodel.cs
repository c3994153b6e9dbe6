/*
 * Tables-style fine-tuning view model for audio streaming, exported as a non-shared MEF part. It
 * specializes the shared tables view model for streaming in four ways: MECO controls come from the
 * streaming source, the memory is treated as non-music, session notes use the first-fit
 * adjustment, and the dual-compression child is the streaming variant. A demo-mode child view
 * model is created at construction and is activated and deactivated with this one. Both navigation
 * commands store the chosen view as a hidden preference and commit it before navigating.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using PRINOZO.Common.EAModel;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AudioStreamingFineTuningTablesViewModel : FittingViews.FineTuning.TablesView.FineTuningTablesViewModel
    {
        private readonly ProFit.Framework.Preferences.UserPreferencesLogicCore.HiddenUserPreferencesFacade _hiddenUserPrefs = new ProFit.Framework.Preferences.UserPreferencesLogicCore.HiddenUserPreferencesFacade();

        [ImportingConstructor]
        public AudioStreamingFineTuningTablesViewModel(IFittingViewModelContext context,
            FineTuning.IVisualCuesMediatorService visualCuesMediatorService):base(context, visualCuesMediatorService, true){
            // Built as in the sliders fine-tuning view model, so each view has its own demo child
            // on FittingDataManager.AudioStreamingDemoManager.
            this.DemoModeViewModel =
                new AudioStreamingDemoModeViewModel(context.NavigationServices, FittingDataManager.AudioStreamingDemoManager);
        }

        protected override MecoModelInputSource GetMecoControlsSource()
        {
            return MecoModelInputSource.Streaming;
        }
        public AudioStreamingDemoModeViewModel DemoModeViewModel { get; }

        public override bool IsDedicatedMusic => false;

        protected override FittingLogicCore.SessionNotes.SessionNotesAdjustment SessionNotesAdjustment =>
            FittingLogicCore.SessionNotes.SessionNotesAdjustment.FirstFit;

        protected override FineTuningMemoryType GetMemoryType()
        {
            return FineTuningMemoryType.NonMusic;
        }

        /// <summary>
        /// Supplies the streaming dual-compression view model, with this tables view model passed
        /// as its parent.
        /// </summary>
        protected override DualCompressionFittingViewModel CreateDualCompressionFittingViewModel(UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager)
        {
            return new AudioStreamingDualCompressionFittingViewModel(this, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager);
        }

        protected override void SetActive()
        {
            base.SetActive();
            DemoModeViewModel.SetActive();
        }

        /// <summary>
        /// Mirrors SetActive in reverse: the demo child detaches from the manager before the base
        /// deactivates.
        /// </summary>
        protected override void SetInactive()
        {
            DemoModeViewModel.SetInactive();
            base.SetInactive();
        }

        /// <summary>
        /// Sets the sliders default to true, commits it at once, then navigates. The tracking call
        /// passes false as its first argument, matching the sliders button in the other fine-tuning
        /// view model.
        /// </summary>
        protected override DelegateCommand CreateNavigateToSlidersCommand()
        {
            return new DelegateCommand(obj =>
            {
                ProFit.DataTracking.TrackData.TrackFineTuningModeToggle(false, true);
                _hiddenUserPrefs.DefaultStreamingFineTuningSlidersView = true;
                ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                this.ViewModelContext.NavigationServices.NavigateToAudioStreamingFineTuningSliders.Execute(null);
            });
        }

        protected override DelegateCommand CreateNavigateToQuickFitCommand()
        {
            return new DelegateCommand(obj =>
            {
                ProFit.DataTracking.TrackData.TrackQuickFitFTToggle(true, true);
                _hiddenUserPrefs.DefaultStreamingIsQuickFit = true;
                ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                this.ViewModelContext.NavigationServices.NavigateToAudioStreamingQuickFit.Execute(null);
                this.FireAlwaysTrueFalsePropertyChangedEvents();
            });
        }
    }
}
