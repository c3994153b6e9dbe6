using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.TargetMatch;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.FittingGraphs;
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
        private DelegateCommand _applyCommand;
        private DelegateCommand _cancelCommand;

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

                _cachedStimulusData[fi.Side] = new CachedTinnitusCustomStimulusData(subFeature);
                subFeature.MinimumDetectionLevelsChanged += CustomStimulusSubFeature_Changed;
                subFeature.MinimumMaskingLevelsChanged += CustomStimulusSubFeature_Changed;
                subFeature.TinnitusWizardHasBeenRunChanged += CustomStimulusSubFeature_Changed;
            }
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
