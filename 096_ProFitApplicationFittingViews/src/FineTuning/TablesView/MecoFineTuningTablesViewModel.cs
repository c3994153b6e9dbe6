/*
 * Drives the non-music fine-tuning tables for Meco instruments. The model input source follows the
 * selected memory index, and the dual-compression view model reads it through a delegate.
 * SetActive subscribes to memory index changes, memory environment changes and
 * environment-adjustment position changes for every visible preset on each instrument side;
 * SetInactive removes the same handlers. On a memory or environment change, the view compares
 * whether the selected memory is a dedicated music preset with its own IsDedicatedMusic. On a
 * mismatch it navigates to the other tables view; otherwise it refreshes its rows.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using UserPreferencesLogicCore = ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    /// NonShared gives each importer its own instance, so event subscriptions and preference
    /// facades are per view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MecoFineTuningTablesViewModel : FineTuningTablesViewModel
    {
        private readonly IMemoryEnvironmentProvider _memoryEnvironmentProvider;
        /// <summary>
        /// Used only by the navigate-to-sliders command to record the tables-versus-sliders
        /// default.
        /// </summary>
        private readonly UserPreferencesLogicCore.HiddenUserPreferencesFacade _hiddenUserPreferences = new UserPreferencesLogicCore.HiddenUserPreferencesFacade();

        [ImportingConstructor]
        public MecoFineTuningTablesViewModel(IFittingViewModelContext context, IVisualCuesMediatorService visualCuesMediatorService, IMemoryEnvironmentProvider memoryEnvironmentProvider) : base(context, visualCuesMediatorService, false)
        {
            _memoryEnvironmentProvider = memoryEnvironmentProvider;
        }

        protected override MecoModelInputSource GetMecoControlsSource()
        {
            // Derived from the memory index at call time, so a later memory switch changes the
            // source without rebuilding anything.
            return CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource();
        }

        protected override DualCompressionFittingViewModel CreateDualCompressionFittingViewModel(UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager)
        {
            // The method group is passed rather than its current result, so the child view model
            // reads the current memory index each time it asks.
            return new MecoDualCompressionFittingViewModel(this, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager, GetMecoControlsSource);
        }

        private void EnvAdj_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // Position changes can arrive when no dual-compression view model exists, and then
            // they are ignored.
            if (DualCompressionFittingViewModel != null)
                DualCompressionFittingViewModel.UpdateIsSideEnabled();
        }

        protected override void SetActive()
        {
            base.SetActive();

            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;

            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // A side without an instrument is skipped through the null-conditional access.
                var vha = GetInstrument(side)?.VirtualHearingAid;
                if (vha != null)
                {
                    // SetInactive unsubscribes by enumerating the same visible presets, so both
                    // enumerations must yield the same indices for every handler to be removed.
                    foreach (var memIndex in vha.GetVisiblePresetIndicesForInstrument())
                        vha.GetEnvironmentsAdjustment(memIndex).PositionChanged += EnvAdj_PositionChanged;
                }
            }

            // Queued on the UI dispatcher, so the music/non-music check runs after SetActive and
            // the base activation have returned.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() => RefreshOrNavigateToAlternateViewIfNeeded());
        }

        protected override void SetInactive()
        {
            // Handlers are removed before base.SetInactive runs, which mirrors SetActive, where
            // they are added after base.SetActive.
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var vha = GetInstrument(side)?.VirtualHearingAid;
                if (vha != null)
                {
                    foreach (var memIndex in vha.GetVisiblePresetIndicesForInstrument())
                        vha.GetEnvironmentsAdjustment(memIndex).PositionChanged -= EnvAdj_PositionChanged;
                }
            }

            MusicCuesMediator.Instance.ClearSelections();

            base.SetInactive();
        }

        private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            RefreshOrNavigateToAlternateViewIfNeeded();
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            RefreshOrNavigateToAlternateViewIfNeeded();
        }

        private void RefreshOrNavigateToAlternateViewIfNeeded()
        {
            // Example: this class reports false, so if the selected memory is a dedicated music
            // preset the values differ and navigation goes to the music tables. The music subclass
            // reports true, so a non-music memory sends it back to the standard tables.
            if (IsInstrumentSetToDedicatedMusic() != IsDedicatedMusic)
            {
                if (IsDedicatedMusic)
                    ViewModelContext.NavigationServices.NavigateToFineTuningTables.Execute(null);
                else
                    ViewModelContext.NavigationServices.NavigateToMusicFineTuningTables.Execute(null);
                // Nothing is refreshed after navigating away, since this view is being replaced.
                return;
            }

            RaisePropertyChanged(nameof(IsDedicatedMusic));

            // Adjustment view models are rebuilt only when the selection manager setup reports
            // that it changed something.
            if (SetupSelectionManagerIfNeeded())
            {
                RefreshAdjustmentViewModels();
            }

            RaisePropertyChanged(nameof(MPORowVisible));
            RaisePropertyChanged(nameof(CRRowsVisible));

            // Raised a second time after the refresh, so bindings read the value again once the
            // rows are rebuilt.
            RaisePropertyChanged(nameof(IsDedicatedMusic));

            FireAllGroupsCollapsedEvent();
        }

        /// <summary>
        /// Fixed to false here; the music subclass overrides it, and GetMemoryType and the
        /// navigation check follow from it.
        /// </summary>
        public override bool IsDedicatedMusic => false;

        protected override FineTuningMemoryType GetMemoryType()
        {
            return IsDedicatedMusic ? FineTuningMemoryType.Music : FineTuningMemoryType.NonMusic;
        }

        private bool IsInstrumentSetToDedicatedMusic()
        {
            // Only one current instrument decides the answer, and the selected memory index is the
            // one checked.
            return GetACurrentFittingInstrument().VirtualHearingAid.IsDedicatedMusicPreset(CurrentMemoryIndexProvider.CurrentMemoryIndex);
        }

        protected override DelegateCommand CreateNavigateToSlidersCommand()
        {
            return new DelegateCommand(obj =>
            {
                DataTracking.TrackData.TrackFineTuningModeToggle(false, false);
                // The preference is set and committed before navigating, so the stored default is
                // written even if navigation replaces this view.
                _hiddenUserPreferences.DefaultFineTuningForOpal2TablesVsSliders = true;
                UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);

                ViewModelContext.NavigationServices.NavigateToFineTuningSliders.Execute(null);
            });
        }

        protected override DelegateCommand CreateNavigateToQuickFitCommand()
        {
            return new DelegateCommand(obj =>
            {
                DataTracking.TrackData.TrackQuickFitFTToggle(true, false);
                ViewModelContext.NavigationServices.NavigateToQuickFit.Execute(null);
                // Raised after navigation has been requested, on this view model.
                FireAlwaysTrueFalsePropertyChangedEvents();
            });
        }
    }
}
