/*
 * Works out, for one hearing instrument's tinnitus feature, which combined tinnitus level step the
 * logged average stimulus falls on, and the selection range around the programmed setting. It
 * reads the reserve output and attenuation limit position maps, keeping only enabled positions,
 * and hands them to the base progress bar model. On refresh it checks the memory and the data log
 * preset, merges both step lists into one, rounds the logged average to the step grid and stores
 * the index of the matching step. The tinnitus feature is looked up once and cached for the other
 * members.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.DataLogging
{
    public class UserStimulusData : ProgressBarViewModel<IEnumerable<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>, KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>
    {
        /// <summary>
        /// Filled on first access through TinnitusFeature and then reused; stays null, with a new
        /// lookup each time, while no feature is found.
        /// </summary>
        private ITinnitusFeature? _tinnitusFeature;
        /// <summary>
        /// Index into the merged step list of the step nearest the logged average, or -1 when there
        /// is none; AverageStep exposes it.
        /// </summary>
        private int _averageStimulusStep;

        /// <summary>
        /// Tells listeners that the three derived tinnitus flags are ready to read.
        /// </summary>
        public UserStimulusData(IFittingInstrument fittingInstrument) : base(fittingInstrument)
        {
            OnPropertyChanged(nameof(IsAnyMemorySetToTinnitus));
            OnPropertyChanged(nameof(IsTinnitusLevelControlEnabled));
            OnPropertyChanged(nameof(IsTinnitusLevelControlDataLogEnabled));
        }

        private ITinnitusFeature? TinnitusFeature => _tinnitusFeature ??= FittingInstrument?.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
        protected override int StepSize => TinnitusFeature!.StepSize.Position;
        protected override IEnumerable<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>? GetReserveSteps() =>
            TinnitusFeature?.ReserveOutput?.PositionMap.ToOrderedEnumerable()
                .Where(positionToItemMapping => positionToItemMapping.Value.Enabled);
        protected override IEnumerable<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>? GetAttenuationSteps() =>
            TinnitusFeature?.AttenuationLimit?.PositionMap.ToOrderedEnumerable()
                .Where(positionToItemMapping => positionToItemMapping.Value.Enabled);
        /// <summary>
        /// Unlike the other members, this looks up the feature each time instead of using the
        /// cached one.
        /// </summary>
        public bool IsTinnitusLevelControlEnabled =>
            FittingInstrument?.VirtualHearingAid?.GetComponent<ITinnitusFeature>()?.StepSize.Enabled ==
            true;
        public bool IsAnyMemorySetToTinnitus =>
            TinnitusFeature?.FeaturePresets?.Any(featurePreset => featurePreset.IsStimulusEnabled()) == true;
        public bool IsTinnitusLevelControlDataLogEnabled => IsTinnitusLevelControlEnabled && IsAnyMemorySetToTinnitus;

        /// <summary>
        /// With no current preset index selected, this falls back to whether any memory has the
        /// stimulus enabled.
        /// </summary>
        public bool IsCurrentMemorySetToTinnitus
        {
            get
            {
                if (CurrentPresetIndex == null)
                {
                    return IsAnyMemorySetToTinnitus;
                }

                return TinnitusFeature?.FeaturePresets?[CurrentPresetIndex.Value]?.IsStimulusEnabled() == true;
            }
        }

        protected override void RefreshAdditionalData(PRINOZO.Fitting.Services.DataLog.IDataLogServicePreset dataLogPreset, IEnumerable<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>? reserveSteps, IEnumerable<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>? attenuationSteps)
        {
            // Both results are reset before the checks, so each early return leaves no tooltip and
            // an average of -1 rather than values from an earlier preset.
            IsTooltipApplicable = false;
            _averageStimulusStep = -1;

            if (!IsCurrentMemorySetToTinnitus)
            {
                return;
            }

            if (dataLogPreset is not PRINOZO.Fitting.Services.DataLog.ITinnitusDataLogServicePreset averageTinnitusPreset)
            {
                return;
            }

            if (!averageTinnitusPreset.HasEnoughTinnitusDataPoints)
            {
                return;
            }

            IsTooltipApplicable = true;

            // Reserve and attenuation steps become one list whose indices are the step positions
            // that AverageStep refers to.
            var currentSteps = MergeReserveAndAttenuationSteps(reserveSteps?.ToList() ?? new List<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>(), attenuationSteps?.ToList());

            var averageStimulus = averageTinnitusPreset.AverageTinnitusStimulusLevel;
            var averageValue = SnapAverageTinnitusStimulusToValidValue(averageStimulus, currentSteps);

            // Finds the first merged step whose key equals the rounded average. If none matches,
            // for example when the average was outside the range, the average stays -1.
            for (var i = 0; i < currentSteps.Count; i++)
            {
                var key = currentSteps[i].Key;
                if (key.Equals(averageValue))
                {
                    _averageStimulusStep = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Rounds the logged average to the nearest multiple of StepSize, but only when it lies
        /// between the first and last merged keys. With an empty list both bounds are 0.
        /// </summary>
        private int SnapAverageTinnitusStimulusToValidValue(
            double averageStimulus,
            IList<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>> mergedSteps)
        {
            var stimulusLevels = mergedSteps?.Select(kvp => kvp.Key)
                .ToList() ?? new List<int>();
            var min = stimulusLevels.FirstOrDefault();
            var max = stimulusLevels.LastOrDefault();

            // An out-of-range average is only truncated, so it usually matches no key in the loop.
            if (averageStimulus < min || averageStimulus > max)
            {
                return (int)averageStimulus;
            }

            // Adding StepSize before the second modulo keeps the remainder non-negative for
            // negative averages, for example -1.5 with step 2 gives 0.5.
            var remainder = (averageStimulus % StepSize + StepSize) % StepSize;
            if (remainder == 0.0)
            {
                return (int)averageStimulus;
            }

            // StepSize / 2 is integer division. With step 2 and average 5.3, the remainder 1.3 is
            // above 1, so the value rounds up to 6.0 and returns 6. With average 4.8 it rounds
            // down to 4.
            if (remainder > StepSize / 2)
            {
                averageStimulus += StepSize - remainder;
            }
            else
            {
                averageStimulus -= remainder;
            }

            return (int)averageStimulus;
        }

        /// <summary>
        /// Puts the attenuation steps in reverse order ahead of the reserve steps. For example,
        /// attenuation [a1, a2] and reserve [r1, r2] give [a2, a1, r1, r2].
        /// </summary>
        private static IList<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>> MergeReserveAndAttenuationSteps(
            IList<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>> reserveSteps,
            IList<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>? attenuationSteps)
        {
            var result = reserveSteps?.ToList() ?? new List<KeyValuePair<int, PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionItem>>();

            if (attenuationSteps != null && attenuationSteps.Any())
            {
                result.InsertRange(0, attenuationSteps.Reverse());
            }

            return result;
        }

        private bool IsTinnitusLevelControl(UserControlFunction userControlFunction) =>
            userControlFunction.IsAnyOf(
            UserControlFunction.Tinnitus,
            UserControlFunction.TinnitusRightRaiseLeftLower,
            UserControlFunction.TinnitusLeftRaiseRightLower,
            UserControlFunction.TinnitusDownUp,
            UserControlFunction.TinnitusUpDown,
            UserControlFunction.TinnitusSprinklerIncrease,
            UserControlFunction.TinnitusSprinklerDecrease);

        public override int AverageStep => _averageStimulusStep;

        public override int SelectionRangeMaximum
        {
            get
            {
                // Index of the current reserve position among the enabled reserve keys. IndexOf
                // gives -1 when the position is not listed, which is clamped to 0 below.
                var preProgrammedRangeMax = TinnitusFeature?.ReserveOutput?.PositionMap.ToOrderedEnumerable()
                    .Where(positionToItemMapping => positionToItemMapping.Value.Enabled)
                    .Select(positionToItemMapping => positionToItemMapping.Key).ToList()
                    .IndexOf(TinnitusFeature!.ReserveOutput!.Position) ?? 0;
                if (preProgrammedRangeMax < 0)
                {
                    preProgrammedRangeMax = 0;
                }
                // For example, ProgrammedSetting 5 with the reserve at index 2 gives a maximum of
                // 7.
                return ProgrammedSetting + preProgrammedRangeMax;
            }
        }

        public override int SelectionRangeMinimum
        {
            get
            {
                var preProgrammedSelectionRange = TinnitusFeature?.AttenuationLimit?.PositionMap.ToOrderedEnumerable()
                    .Where(positionToItemMapping => positionToItemMapping.Value.Enabled)
                    .Select(positionToItemMapping => positionToItemMapping.Key).ToList()
                    .IndexOf(TinnitusFeature!.AttenuationLimit!.Position) ?? 0;
                // One is added so that index 0 still lowers the minimum by one step, and a missing
                // position (-1) lowers it by none. For example, setting 5 with index 1 gives 3,
                // never below 0.
                preProgrammedSelectionRange++;
                return Math.Max(0, ProgrammedSetting - preProgrammedSelectionRange);
            }
        }
    }
}
