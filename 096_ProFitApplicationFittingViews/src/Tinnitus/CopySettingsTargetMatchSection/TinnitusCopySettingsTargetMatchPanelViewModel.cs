/*
 * View model for the tinnitus panel section that copies tinnitus settings from one memory slot to
 * another. Activation fills the list of target slot labels, picks the current memory as the source
 * and a default target, and attaches the timer that hides the success checkmark; deactivation
 * detaches that timer. The copy command is enabled only when source and target differ. It runs the
 * copy for each side in CurrentSide inside one busy-cursor scope and one binaural event
 * transaction. Success is shown with a checkmark and failures with a message box.
 */
namespace ProFit.Application.FittingViews.Tinnitus.CopySettingsTargetMatchSection
{
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Tinnitus;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore.EventTransactions;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.UpperGraphs;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.DataTracking;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;
    using ProFitStringEnums;
    using Shared.Framework.MVVM;
    using Zenrovio.Shared.Controls.WPF;
    using Zenrovio.Shared.Framework.MVVM;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// NonShared creation gives every importer its own instance, so indices and timer state are not
    /// shared between panels.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusCopySettingsTargetMatchPanelViewModel : TinnitusAccordionPanelViewModel
    {
        [Import]
        public BestFitControlViewModel TargetMatchTinnitusButtonViewModel { get; private set; }

        public class CopyCompletedEventArgs : EventArgs
        {
            public CopyCompletedEventArgs(int sourceIndex, int targetIndex)
            {
                SourceIndex = sourceIndex;
                TargetIndex = targetIndex;
            }

            public int SourceIndex { get; }

            public int TargetIndex { get; }
        }

        public event EventHandler<CopyCompletedEventArgs> CopyCompleted;

        [ImportingConstructor]
        public TinnitusCopySettingsTargetMatchPanelViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider) : base(context, currentMemoryIndexProvider)
        {
            CopyTinnitusSettingsToMemoryCommand = new DelegateCommand(ExecuteCopyTinnitusSettingsToMemoryCommand, CanExecuteCopyTinnitusSettingsToMemory);
        }

        protected override void SetActive()
        {
            base.SetActive();
            InitializeCopyToMemoryIndices();
            InitializeCopyFromToPresetIndices();
            // SetActive and SetInactive must stay paired, because each activation adds one Tick
            // handler and activating twice without deactivating would attach it twice.
            _clearCopyTinnitusSuccessCheckmark.Tick += ClearCopyTinnitusSuccessCheckmark_Tick;
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            _clearCopyTinnitusSuccessCheckmark.Tick -= ClearCopyTinnitusSuccessCheckmark_Tick;
        }

        public bool IsCustomPreset => PresetUtils.IsCustomPreset(GetACurrentFittingInstrument().VirtualHearingAid, CopyFromPresetIndex);

        /// <summary>
        /// Slots are shown 1-based, so the initial -1 shows as 0 until a source is set.
        /// </summary>
        public int CopyFromPresetIndexDisplayValue => CopyFromPresetIndex + 1;

        public ObservableCollection<string> CopyMemoryToDataSource { get; } = new ObservableCollection<string>();

        private int _copyFromPresetIndex = -1;
        public int CopyFromPresetIndex
        {
            get { return _copyFromPresetIndex;}
            set
            {
                // SetProperty reports whether the value changed, so the display value and the
                // command's enabled state are refreshed only on a real change.
                if (SetProperty(ref _copyFromPresetIndex, value))
                {
                    OnPropertyChanged(nameof(CopyFromPresetIndexDisplayValue));
                    CopyTinnitusSettingsToMemoryCommand.FireCanExecuteChanged();
                }
            }
        }

        private int _copyToPresetIndex = -1;
        public int CopyToPresetIndex
        {
            get { return _copyToPresetIndex;}
            set
            {
                if (SetProperty(ref _copyToPresetIndex, value))
                {
                    CopyTinnitusSettingsToMemoryCommand.FireCanExecuteChanged();
                    // A new target invalidates the previous success indicator.
                    ShowCopyTinnitusSuccessCheckmark = false;
                }
            }
        }

        public DelegateCommand CopyTinnitusSettingsToMemoryCommand { get; }

        private bool CanExecuteCopyTinnitusSettingsToMemory(object sender)
        {
            // Both indices start at -1 and are therefore equal, which keeps the command disabled
            // until they are initialised to different slots.
            return CopyFromPresetIndex != CopyToPresetIndex;
        }

        private void ExecuteCopyTinnitusSettingsToMemoryCommand(object sender)
        {
            var sourceIndex = CopyFromPresetIndex;
            var targetIndex = CopyToPresetIndex;

            // The tracking call receives 1-based slot numbers, while the copy and the event use
            // the 0-based indices.
            TrackData.TrackTinnitusMemoryCopy(sourceIndex + 1, targetIndex + 1);

            CopyTinnitusSettings(CurrentSide, sourceIndex, targetIndex);
            // CopyCompleted is raised after CopyTinnitusSettings returns, whatever the outcome on
            // each side.
            CopyCompleted?.Invoke(this, new CopyCompletedEventArgs(sourceIndex, targetIndex));
        }

        private bool _showCopyTinnitusSuccessCheckmark;
        public bool ShowCopyTinnitusSuccessCheckmark 
        {
            get { return _showCopyTinnitusSuccessCheckmark; }
            set { SetProperty(ref _showCopyTinnitusSuccessCheckmark, value); }
        }

        private void DisplayErrorsForCopyTinnitusSettings(FittingSide erroredSides, FittingSide attemptedSides)
        {
            string errorMessage;
            // When every attempted side failed, the general text is shown; otherwise the binaural
            // text names the sides that failed.
            if (attemptedSides == erroredSides)
            {
                errorMessage = UITranslator.GetString(ProFitStringKeys.TinnitusCopyTargetMatchCopyFailedBody);
            }
            else
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.TinnitusCopyTargetMatchCopyFailedBinaural), erroredSides);
            }

            var messageBox = new SimpleCustomWpfMessageBox(errorMessage, UITranslator.GetString(ProFitStringKeys.TinnitusCopyTargetMatchCopyFailedHeader), MessageBoxButtons.OK);
            messageBox.Show();
        }

        private void CopyTinnitusSettings(FittingSide sidesToCopy, int sourceIndex, int destinationIndex)
        {
            if (sidesToCopy == FittingSide.None)
            {
                return;
            }

            // The clone holds the sides not yet copied. Each successful CopyTo removes its side,
            // so afterwards the clone is exactly the set of failed sides.
            var sidesToCopyClone = sidesToCopy;

            using (ApplicationCursorManager.SetDisposableCursor(Zenrovio.Shared.Controls.WPF.CursorType.Busy))
            {
                var eventTransactionContext = new EventTransactionContext(TransactionType.ChangeFeaturePresetValue)
                {
                    UndoText = UITranslator.GetString(ProFitStringKeys.TinnitusCopyTargetMatchSettingsText)
                };
                using (FittingDataManager.CreateBinauralEventTransaction(eventTransactionContext))
                {
                    try
                    {
                        foreach (var eventFittingSide in sidesToCopy.GetSingleSideIterator())
                        {
                            // Reads the source slot's feature preset for this side and asks it to
                            // copy into the destination slot; a false result leaves the side
                            // marked as failed.
                            if (_tinnitusFeatures[eventFittingSide].FeaturePresets[sourceIndex].CopyTo(destinationIndex))
                            {
                                // successfully copied
                                sidesToCopyClone = sidesToCopyClone.RemoveSide(eventFittingSide);
                            }
                        }
                    }
                    finally
                    {
                        //  Adjustment SessionNotes which screens are impacted by the change
                        eventTransactionContext.SessionNotesAdjustmentContext =
                            new FeatureResetSessionNotesAdjustmentContext(
                                new FeatureResetSessionNotesAdjustmentDetails(SessionNotesFeature.Tinnitus, destinationIndex),
                                sidesToCopy.RemoveSide(sidesToCopyClone));
                    }

                    // Example: Left and Right are attempted and Left fails. The clone ends as
                    // Left, so this check shows the checkmark for Right, and the next check
                    // reports Left with the binaural text.
                    if(sidesToCopyClone != sidesToCopy)
                    {
                        ShowCopyTinnitusSuccessCheckmark = true;
                        _clearCopyTinnitusSuccessCheckmark.Start();
                    }

                    // check for any errors
                    if (sidesToCopyClone != FittingSide.None)
                    {
                        DisplayErrorsForCopyTinnitusSettings(sidesToCopyClone, sidesToCopy);
                    }
                }
            }
        }

        /// <summary>
        /// This is a one-shot hide: the tick clears the checkmark and stops the timer, so each
        /// Start keeps the checkmark visible for about one second.
        /// </summary>
        private readonly DispatcherTimer _clearCopyTinnitusSuccessCheckmark = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        private void ClearCopyTinnitusSuccessCheckmark_Tick(object sender, EventArgs e)
        {
            ShowCopyTinnitusSuccessCheckmark = false;
            _clearCopyTinnitusSuccessCheckmark.Stop();
        }

        public bool IsStimulusEnabledOnAnyCurrentSide
        {
            get
            {
                // Each single side in CurrentSide is tested in turn. The first side with an
                // enabled stimulus ends the loop, and if no side qualifies the result is false.
                foreach (var side in CurrentSide.GetSingleSideIterator())
                {
                    if (IsStimulusEnabled(side))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private bool IsStimulusEnabled(FittingSide side)
        {
            // A side qualifies when any of its tinnitus features has the stimulus enabled in the
            // preset at the current memory index.
            return _tinnitusFeatures.ViewFrom(side).Any(feature => feature.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex].IsStimulusEnabled());
        }

        protected override void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Source and target are reset before the base handler runs.
            InitializeCopyFromToPresetIndices();
            base.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(sender, e);
        }

        protected override void RefreshPanelView()
        {
            OnPropertyChanged(nameof(IsStimulusEnabledOnAnyCurrentSide));
            TargetMatchTinnitusButtonViewModel.TargetFitTinnitusCommand.FireCanExecuteChanged();
            ShowCopyTinnitusSuccessCheckmark = false;
        }

        private void InitializeCopyFromToPresetIndices()
        {
            CopyFromPresetIndex = CurrentMemoryIndexProvider.CurrentMemoryIndex;

            // IsCustomPreset is computed from CopyFromPresetIndex, so it is announced after the
            // source changes.
            OnPropertyChanged(nameof(IsCustomPreset));

            var visiblePresetIndices = PresetUtils.GetVisiblePresetIndicesForAllInstruments(RightFI.VirtualHearingAid, LeftFI.VirtualHearingAid).Where(i => i != CopyFromPresetIndex).OrderBy(i => i);

            // The target is the entry at the position equal to the source index, in the sorted
            // list of visible slots with the source removed. Example: visible 0,1,2,3 with source
            // 1 gives 0,2,3 and target 2. Source 3 gives 0,1,2; position 3 is past the end, so
            // ElementAtOrDefault returns 0.
            CopyToPresetIndex = visiblePresetIndices.ElementAtOrDefault(CopyFromPresetIndex);
        }

        private void InitializeCopyToMemoryIndices()
        {
            CopyMemoryToDataSource.Clear();

            // The list is rebuilt from scratch on each activation with 1-based labels, so visible
            // indices 0, 1 and 3 become "1", "2" and "4".
            foreach (var i in PresetUtils.GetVisiblePresetIndicesForAllInstruments(RightFI.VirtualHearingAid, LeftFI.VirtualHearingAid))
            {
                var displayValue = (i + 1).ToString(CultureInfo.InvariantCulture);
                CopyMemoryToDataSource.Add(displayValue);
            }
        }
    }
}
