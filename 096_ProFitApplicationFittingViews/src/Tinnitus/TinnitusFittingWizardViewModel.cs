using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.TargetMatch;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Tinnitus.TableControl;
using ProFit.Application.FittingViews.Tinnitus.TableView;
using ProFit.Application.FittingViews.Tinnitus.Wizard;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Tinnitus
{
    /// <summary>
    /// View model of the custom-stimulus wizard dialog. While it is active it keeps a working copy of each supported
    /// ear's wizard measurements, taken again whenever the measurements change, so the copy survives the roll-back of
    /// the wizard's undo transaction; the director then writes the copy back (SetFinalStimulusValues), target-matches
    /// the ears already on the custom stimulus, reports ears whose measurements make no custom stimulus and switches
    /// the remaining ears to it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusFittingWizardViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Asks the director to close the wizard; WasCanceled tells it to discard the wizard's changes.
        /// </summary>
        public class CloseRequestedEventArgs : EventArgs
        {
            public CloseRequestedEventArgs(bool wasCanceled)
            {
                WasCanceled = wasCanceled;
            }

            public bool WasCanceled { get; }
        }

        private readonly Dictionary<Side, CachedTinnitusCustomStimulusData> _cachedStimulusData = new Dictionary<Side, CachedTinnitusCustomStimulusData>();
        // Per wizard ear: the path of its band levels to the aid, the band being measured, and the level steps of that band.
        private readonly Dictionary<Side, (ITinnitusWizardDirectParameterUpdate Aid, TinnitusSelectionManager Band, TinnitusWizardMultiUpDownAdjustment Level)> _wizardEars =
            new Dictionary<Side, (ITinnitusWizardDirectParameterUpdate, TinnitusSelectionManager, TinnitusWizardMultiUpDownAdjustment)>();
        private DelegateCommand _applyCommand;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _nextCommand;

        [ImportingConstructor]
        public TinnitusFittingWizardViewModel(IFittingViewModelContext context)
            : base(context)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// The tinnitus graph of the right ear (null when the right ear does not support the wizard).
        /// </summary>
        public FittingGraphViewModel RightFittingGraphViewModel { get; set; }

        /// <summary>
        /// The tinnitus graph of the left ear (null when the left ear does not support the wizard).
        /// </summary>
        public FittingGraphViewModel LeftFittingGraphViewModel { get; set; }

        /// <summary>
        /// Closes the wizard keeping its measurements.
        /// </summary>
        public ICommand ApplyCommand => _applyCommand ??= new DelegateCommand(_ => CloseRequested?.Invoke(this, new CloseRequestedEventArgs(false)));

        /// <summary>
        /// Closes the wizard discarding its measurements.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(_ => CloseRequested?.Invoke(this, new CloseRequestedEventArgs(true)));

        /// <summary>
        /// The measurement step of the wizard: minimum detection levels first, then minimum masking levels; NotRunning once
        /// both are measured.
        /// </summary>
        public TinnitusWizardStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                WizardInstruments(FeatureSupportedSide).ToList().ForEach(fi => fi.TinnitusManager.CustomStimulusWizardStatus = value);
                OnPropertyChanged(nameof(Status));
                _nextCommand?.FireCanExecuteChanged();
            }
        }

        private TinnitusWizardStatus _status;

        /// <summary>The right ear could not hear the masking of the band being measured.</summary>
        public bool RightCouldNotTest { get => _couldNotTest[Side.Right]; set { _couldNotTest[Side.Right] = value; OnPropertyChanged(nameof(RightCouldNotTest)); } }

        /// <summary>The left ear could not hear the masking of the band being measured.</summary>
        public bool LeftCouldNotTest { get => _couldNotTest[Side.Left]; set { _couldNotTest[Side.Left] = value; OnPropertyChanged(nameof(LeftCouldNotTest)); } }

        private readonly Dictionary<Side, bool> _couldNotTest = new Dictionary<Side, bool> { [Side.Right] = false, [Side.Left] = false };

        /// <summary>Measures the next lower or higher band.</summary>
        public ICommand DecreaseFrequencyCommand => new DelegateCommand(_ => ForEachEar(ear => ear.Band.TrySelectNextAdjustmentOnKeyboardInput(false)));

        public ICommand IncreaseFrequencyCommand => new DelegateCommand(_ => ForEachEar(ear => ear.Band.TrySelectNextAdjustmentOnKeyboardInput(true)));

        /// <summary>Steps the measured band's level down or up and presents it.</summary>
        public ICommand DecreaseLevelCommand => new AsyncDelegateCommand(_ => { ForEachEar(ear => { if (ear.Level.CanDecrement()) ear.Level.Decrement(); }); return PresentAsync(); });

        public ICommand IncreaseLevelCommand => new AsyncDelegateCommand(_ => { ForEachEar(ear => { if (ear.Level.CanIncrement()) ear.Level.Increment(); }); return PresentAsync(); });

        /// <summary>Plays the measured band alone in the aids, at its level.</summary>
        public ICommand PresentationCommand => new AsyncDelegateCommand(_ => PresentAsync());

        /// <summary>Mutes every band in the aids.</summary>
        public ICommand MuteCommand => new AsyncDelegateCommand(_ => Task.WhenAll(_wizardEars.Values.Select(ear => ear.Aid.MuteTinnitusBandsAsync())));

        /// <summary>
        /// Takes the measured band's level as its minimum detection (or masking) level, with the ear's could-not-test, and
        /// goes to the next band; after the last band the next step begins.
        /// </summary>
        public ICommand NextCommand => _nextCommand ??= new DelegateCommand(_ => Next(), _ => Status != TinnitusWizardStatus.NotRunning);

        private void Next()
        {
            var lastBand = false;
            foreach (var fi in WizardInstruments(FeatureSupportedSide).Where(fi => _wizardEars.ContainsKey(fi.Side)))
            {
                var ear = _wizardEars[fi.Side];
                var subFeature = GetCustomStimulusSubFeature(fi);
                var band = ear.Band.AllChannelSelectionInfos.First(channel => channel.IsHardSelected()).Index;
                var level = ear.Aid.GetTinnitusBandDigitalLevels()[band];
                if (Status == TinnitusWizardStatus.MinimumDetectionLevel)
                {
                    subFeature.MinimumDetectionLevels = subFeature.MinimumDetectionLevels.Select((l, i) => i == band ? level : l).ToList();
                }
                else
                {
                    subFeature.MinimumMaskingLevels = subFeature.MinimumMaskingLevels.Select((l, i) => i == band ? level : l).ToList();
                    subFeature.CouldNotTestMinimumMaskingLevels = subFeature.CouldNotTestMinimumMaskingLevels.Select((c, i) => i == band ? _couldNotTest[fi.Side] : c).ToList();
                }

                lastBand = band == ear.Band.AllChannelSelectionInfos.Count - 1;
                if (lastBand)
                {
                    ear.Band.DeselectAllCells();
                    ear.Band.AllChannelSelectionInfos[0].CellSelectionInfos.ForEach(cell => cell.Selected = true);
                }
                else
                {
                    ear.Band.TrySelectNextAdjustmentOnKeyboardInput(true);
                }
            }

            RightCouldNotTest = LeftCouldNotTest = false;
            if (lastBand)
            {
                Status = Status == TinnitusWizardStatus.MinimumDetectionLevel ? TinnitusWizardStatus.MinimumMaskingLevel : TinnitusWizardStatus.NotRunning;
            }
        }

        private void ForEachEar(Action<(ITinnitusWizardDirectParameterUpdate Aid, TinnitusSelectionManager Band, TinnitusWizardMultiUpDownAdjustment Level)> action) =>
            _wizardEars.Values.ToList().ForEach(action);

        private Task PresentAsync() => Task.WhenAll(_wizardEars.Values.Select(ear => ear.Aid.ApplyAdjustmentLevelsMutingOtherBandsAsync(
            ear.Band.AllChannelSelectionInfos.Where(channel => channel.IsHardSelected()).Select(channel => channel.Index).ToList())));

        protected override void SetActive()
        {
            base.SetActive();

            _cachedStimulusData.Clear();
            foreach (var fi in WizardInstruments(FeatureSupportedSide))
            {
                var subFeature = GetCustomStimulusSubFeature(fi);
                if (subFeature == null)
                {
                    continue;
                }

                // One group of all the aid's tinnitus bands; the first band is measured first.
                var band = new TinnitusSelectionManager(fi, new List<int> { fi.VirtualHearingAid.ChannelConfiguration.TinnitusProductChannels.Count },
                    new List<string> { string.Empty }, new List<int> { 1 }, TinnitusCuesMediator.Instance);
                band.AllChannelSelectionInfos[0].CellSelectionInfos.ForEach(cell => cell.Selected = true);
                _wizardEars[fi.Side] = (new TinnitusWizardDirectParameterUpdate(fi), band, new TinnitusWizardMultiUpDownAdjustment(band, fi));

                _cachedStimulusData[fi.Side] = new CachedTinnitusCustomStimulusData(subFeature);
                subFeature.MinimumDetectionLevelsChanged += CustomStimulusSubFeature_Changed;
                subFeature.MinimumMaskingLevelsChanged += CustomStimulusSubFeature_Changed;
                subFeature.TinnitusWizardHasBeenRunChanged += CustomStimulusSubFeature_Changed;
            }

            Status = TinnitusWizardStatus.MinimumDetectionLevel;
        }

        /// <summary>
        /// The director makes the wizard inactive before it rolls the wizard's transaction back, so the working copies
        /// stop following the measurements there and keep the wizard's values.
        /// </summary>
        protected override void SetInactive()
        {
            foreach (var fi in WizardInstruments(SupportedSide))
            {
                var subFeature = GetCustomStimulusSubFeature(fi);
                if (subFeature != null)
                {
                    subFeature.MinimumDetectionLevelsChanged -= CustomStimulusSubFeature_Changed;
                    subFeature.MinimumMaskingLevelsChanged -= CustomStimulusSubFeature_Changed;
                    subFeature.TinnitusWizardHasBeenRunChanged -= CustomStimulusSubFeature_Changed;
                }
            }

            foreach (var ear in _wizardEars.Values)
            {
                ear.Level.Dispose();
                ear.Band.Dispose();
            }

            _wizardEars.Clear();
            base.SetInactive();
        }

        private void CustomStimulusSubFeature_Changed(object sender, EventArgs e)
        {
            foreach (var cachedData in _cachedStimulusData.Values)
            {
                cachedData.UpdateFromSource();
            }
        }

        /// <summary>
        /// Writes the wizard's measurements of the given ears back to their hearing aids, marking the wizard as run.
        /// </summary>
        public void SetFinalStimulusValues(FittingSide side)
        {
            foreach (var fi in WizardInstruments(side))
            {
                if (_cachedStimulusData.TryGetValue(fi.Side, out var cachedData))
                {
                    cachedData.TinnitusWizardHasBeenRun = true;
                    cachedData.WriteBackToSource();
                }
            }
        }

        /// <summary>
        /// Ears whose current memory already plays the custom stimulus get their bands matched again to the new
        /// measurements.
        /// </summary>
        public void TargetMatchDevicesAlreadyUsingCustomStimulus(FittingSide sidesWithValidMeasurements)
        {
            foreach (var fi in WizardInstruments(sidesWithValidMeasurements))
            {
                var preset = fi.VirtualHearingAid.GetComponent<ITinnitusFeature>()?.FeaturePresets[fi.CurrentPresetIndex];
                if (preset?.TinnitusStimulusMode?.Position == TinnitusStimulusMode.Custom)
                {
                    fi.VirtualHearingAid.GetComponent<ITinnitusTargetMatchService>()?.MatchTinnitusBandsUsingAudiogram(fi.CurrentPresetIndex);
                }
            }
        }

        /// <summary>
        /// Tells the user when a wizard ear's measurements cannot make a custom stimulus. The ears checked are the
        /// wizard's own; the given sides only choose between the one-aid and the two-aid wording.
        /// </summary>
        public void AlertUserToErrorsApplyingStimulusIfNeeded(FittingSide sidesWithInvalidMeasurements)
        {
            var anyInvalid = WizardInstruments(FeatureSupportedSide)
                .Any(fi => GetCustomStimulusSubFeature(fi)?.ValuesAreValidForCustomStimulus() == false);
            if (!anyInvalid)
            {
                return;
            }

            var message = UITranslator.GetString(sidesWithInvalidMeasurements == FittingSide.Binaural
                ? ProFitStringKeys.Tinnitus_FittingWizard_ApplyError_BothHearingAids
                : ProFitStringKeys.Tinnitus_FittingWizard_ApplyError_OneHearingAid);
            SimpleCustomWpfMessageBox.Show(message, UITranslator.GetString(ProFitStringKeys.Tinnitus_FittingWizard_ApplyError_Title),
                global::Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }

        /// <summary>
        /// Switches the current memory of the given ears to the custom stimulus where that choice is available (the
        /// measurements are valid), as one undo step; true when at least one ear was switched.
        /// </summary>
        public bool TrySetCustomShape(FittingSide sides)
        {
            bool anySet = false;
            foreach (var fi in WizardInstruments(sides))
            {
                var stimulusMode = fi.VirtualHearingAid.GetComponent<ITinnitusFeature>()?.FeaturePresets[fi.CurrentPresetIndex]?.TinnitusStimulusMode;
                if (stimulusMode == null || !stimulusMode.PositionMap.ContainsPosition(TinnitusStimulusMode.Custom)
                    || !stimulusMode.PositionMap[TinnitusStimulusMode.Custom].Enabled)
                {
                    continue;
                }

                var context = new EventTransactionContext(TransactionType.ChangeFeaturePresetValue)
                {
                    UndoText = UITranslator.GetString(ProFitStringKeys.Tinnitus_FittingWizard_Stimulus_UndoLabel)
                };
                using (fi.CreateEventTransaction(context))
                {
                    stimulusMode.Position = TinnitusStimulusMode.Custom;
                }
                anySet = true;
            }

            return anySet;
        }

        /// <summary>
        /// The instruments of the given sides that support the custom-stimulus wizard.
        /// </summary>
        private IEnumerable<IFittingInstrument> WizardInstruments(FittingSide side)
        {
            return SupportedInstruments.ViewFrom(side)
                .Where(fi => fi?.VirtualHearingAid != null && fi.TinnitusManager.IsCustomStimulusWizardSupported);
        }

        private static ITinnitusCustomStimulusSubFeature GetCustomStimulusSubFeature(IFittingInstrument fi)
        {
            return fi.VirtualHearingAid?.GetComponent<ITinnitusFeature>()?.CustomStimulusSubFeature;
        }
    }
}
