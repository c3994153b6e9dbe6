/*
 * Limits which positions of a gain adjustment stay enabled while dedicated music is on, using two
 * checks: a compression-ratio check against a paired adjustment's gain and digital thresholds, and
 * a check that the modeled response of a cloned hearing aid stays within tolerance of the target
 * and below the OCL limits. Apply either runs the adjacent-channel path or the ratio rule alone.
 * The adjacent-channel path binary-searches a window of target-valid positions on the clone,
 * disables positions outside it and may then rerun the ratio rule on the paired adjustment. When
 * the current position is rejected it moves to the nearest accepted one, and for soft rules the
 * moderate and all-gain adjustments are kept in step. The clone's adjustments and modeled response
 * provider are built on first use and refreshed after the music feature reports a changed clone.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class LimitPositionDedicatedMusicRule : ILimitPositionDedicatedMusicRule
    {
        /// <summary>
        /// Raised by the adjacent path after the affected adjustment has been moved off an original
        /// position that fell outside the target window, once that position is also disabled on the
        /// unconstrained adjustment.
        /// </summary>
        public event EventHandler<EventArgs> UnconstrainedAdjustmentOriginalPositionDisabled;
        /// <summary>
        /// Input level handed to the modeled response provider factory, chosen by the rule's input
        /// level category; only Soft and Loud have entries.
        /// </summary>
        private readonly Dictionary<InputLevelCategory, int> _inputLevelMap =
            new Dictionary<InputLevelCategory, int>()
            {
                { InputLevelCategory.Soft, 65 },
                { InputLevelCategory.Loud, 80 }
            };
        /// <summary>
        /// Largest absolute difference allowed between the modeled 2cc average gain and the target
        /// before a position fails the target check; it also steers the binary search up or down.
        /// </summary>
        private const double ToleranceRangeBetweenTargetAndModeledResponse = 10;

        /// <summary>
        /// Filled lazily from the provider on first read and then reused.
        /// </summary>
        private IReadOnlyList<double> _softThresholdDigitalValues;
        private IReadOnlyList<double> _loudThresholdDigitalValues;

        private readonly IMusicFeature _musicFeature;
        /// <summary>
        /// Set by the music feature's ClonedVhaChanged event so the next
        /// InitializeClonedAdjustments call re-reads the cloned adjustments and modeling service.
        /// </summary>
        private bool _isClonedVhaStateInvalid;

        private readonly Action<IVirtualHearingAid> _syncCloneWithSourceVirtualHearingAidUpdatesAction;
        private readonly InputLevelCategory _inputLevelCategory;
        private readonly int _presetIndex;
        private readonly int _productChannelIndex;
        private readonly int _adjacentChannelIndex;
        private readonly IAdjustment<int> _unconstrainedAdjacentAdjustment;
        private readonly IReadOnlyList<IProductChannel> _productChannels;
        private readonly Func<bool> _isDedicatedMusicEnabled;

        private readonly Func<IReadOnlyList<double>> _softThresholdDigitalValuesProvider;
        private readonly Func<IReadOnlyList<double>> _loudThresholdDigitalValuesProvider;
        private readonly IReadOnlyList<int> _dspChannels;

        private readonly IAdjustment<int> _unconstrainedAdjustment;
        private readonly IAdjustment<int> _allGainAdjustment;
        private readonly double _defaultMaximumCompressionRatio;

        /// <summary>
        /// Adjustment on the cloned hearing aid that mirrors the affected channel; target checks
        /// move it to each probed position so the modeled response reflects that position.
        /// </summary>
        private IAdjustment<int> _clonedAdjustment;
        private IAdjustment<int> _clonedAdjacentAdjustment;
        private IModeledResponseProvider _modeledResponseProvider;
        private readonly IModeledResponseProviderFactory _modeledResponseProviderFactory;
        private readonly ITargetGainProvider _targetProvider;
        private readonly Func<IReadOnlyList<double>> _oclThresholdValuesProvider;
        private readonly IModelInputVolumeControl _volumeControl;
        /// <summary>
        /// Chooses the path taken by Apply and also makes UpdateModerateAndAllGainAdjustment copy
        /// unconstrained enable states.
        /// </summary>
        private readonly bool _isAdjacentChannelChanged;
        private readonly IAdjustment<int> _theOtherAdjustment;
        private readonly IAdjustment<int> _theOtherUnconstrainedAdjustment;
        private readonly IAdjustment<int> _moderateAdjustment;
        private readonly IAdjustment<int> _unconstrainedModerateAdjustment;

        /// <summary>
        /// Highest position index of the affected adjustment, refreshed by Apply before any bound
        /// is computed; the soft maximum bound is capped by it.
        /// </summary>
        private int _maxAdjustmentPosition;

        public LimitPositionDedicatedMusicRule(
            Func<IReadOnlyList<double>> softThresholdDigitalValuesProvider,
            Func<IReadOnlyList<double>> loudThresholdDigitalValuesProvider,
            IEnumerable<int> dspChannels,
            ITargetGainProvider targetProvider,
            IModeledResponseProviderFactory modeledResponseProviderFactory,
            IMusicFeature musicFeature,
            Action<IVirtualHearingAid> syncCloneWithSourceVirtualHearingAidUpdatesAction,
            InputLevelCategory inputLevelCategory,
            int presetIndex,
            int productChannelIndex,
            IReadOnlyList<IProductChannel> productChannels,
            Func<bool> isDedicatedMusicEnabled,
            IAdjustment<int> unconstrainedAdjustment,
            bool isAdjacentChannel,
            Func<IReadOnlyList<double>> oclThresholdValuesProvider,
            IAdjustment<int> theOtherAdjustment,
            IAdjustment<int> theOtherUnconstrainedAdjustment,
            IAdjustment<int> moderateAdjustment,
            IAdjustment<int> unconstrainedModerateAdjustment,
            IAdjustment<int> allGainAdjustment,
            double defaultMaximumCompressionRatio,
            int adjacentChannelIndex = 0,
            IAdjustment<int> unconstrainedAdjacentAdjustment = null,
            IModelInputVolumeControl volumeControl = null)
        {
            _productChannels = productChannels.ThrowIfNull(nameof(productChannels));
            _inputLevelCategory = inputLevelCategory;
            _isDedicatedMusicEnabled = isDedicatedMusicEnabled.ThrowIfNull(nameof(isDedicatedMusicEnabled));
            _dspChannels = dspChannels
                            .AsReadOnlyList()
                            .ThrowIfNull(nameof(dspChannels));
            _presetIndex = presetIndex;
            _productChannelIndex = productChannelIndex;
            _unconstrainedAdjustment = unconstrainedAdjustment.ThrowIfNull(nameof(unconstrainedAdjustment));
            _productChannelIndex = productChannelIndex;
            _targetProvider = targetProvider;
            _modeledResponseProviderFactory = modeledResponseProviderFactory;
            _oclThresholdValuesProvider = oclThresholdValuesProvider.ThrowIfNull(nameof(oclThresholdValuesProvider));
            _softThresholdDigitalValuesProvider = softThresholdDigitalValuesProvider
                .ThrowIfNull(nameof(softThresholdDigitalValuesProvider));
            _loudThresholdDigitalValuesProvider = loudThresholdDigitalValuesProvider
                .ThrowIfNull(nameof(loudThresholdDigitalValuesProvider));
            _isAdjacentChannelChanged = isAdjacentChannel;
            _theOtherAdjustment = theOtherAdjustment;
            _theOtherUnconstrainedAdjustment = theOtherUnconstrainedAdjustment;
            _moderateAdjustment = moderateAdjustment;
            _unconstrainedModerateAdjustment = unconstrainedModerateAdjustment;
            _allGainAdjustment = allGainAdjustment;
            _defaultMaximumCompressionRatio = defaultMaximumCompressionRatio;
            _adjacentChannelIndex = adjacentChannelIndex;
            _unconstrainedAdjacentAdjustment = unconstrainedAdjacentAdjustment;
            _volumeControl = volumeControl;
            _syncCloneWithSourceVirtualHearingAidUpdatesAction =
                                syncCloneWithSourceVirtualHearingAidUpdatesAction
                                .ThrowIfNull(nameof(syncCloneWithSourceVirtualHearingAidUpdatesAction));
            _isClonedVhaStateInvalid = false;
            _musicFeature = musicFeature.ThrowIfNull(nameof(musicFeature));
            // The subscription lets a replaced clone be noticed lazily instead of rebuilding
            // cloned state on every call.
            _musicFeature.ClonedVhaChanged += OnDedicatedMusicMecoFeatureAccessClonedVhaChanged;
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment,
                            PositionChangedEventArgs<int> positionChangeInfo,
                            IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            // Nothing is limited while dedicated music is off or while positions are being
            // restored by deserialization.
            if (!_isDedicatedMusicEnabled.Invoke() || positionChangeInfo?.IsDeserializing == true)
                return;

            // Must be set before either path runs because
            // MaxValidPositionBasedOnTheOtherUnconstrainedAdjustment reads it for the soft case.
            _maxAdjustmentPosition = affectedAdjustment.PositionMap.OrderedPositions.Count - 1;

            if (_isAdjacentChannelChanged)
            {
                ApplyAdjacent(affectedAdjustment);
            }
            else
            {
                ApplyMusicCompressionRatio(changingAdjustment, affectedAdjustment);
            }
        }

        private void OnDedicatedMusicMecoFeatureAccessClonedVhaChanged(object sender, EventArgs e)
        {
            _isClonedVhaStateInvalid = true;
        }

        /// <summary>
        /// Adjacent-channel path: positions outside a window where the clone's modeled gain meets
        /// the target and OCL check are disabled on both the affected and unconstrained
        /// adjustments, positions inside the window get the compression-ratio check, and the
        /// current position moves if it was rejected.
        /// </summary>
        private void ApplyAdjacent(IAdjustment<int> affectedAdjustment)
        {
            InitializeClonedAdjustments();
            // The clone's adjacent channel is set to the unconstrained adjacent position first, so
            // every modeled response taken during the search includes that channel's setting.
            _clonedAdjacentAdjustment.PositionMap[_unconstrainedAdjacentAdjustment.Position].Enabled = true;
            _clonedAdjacentAdjustment.Position = _unconstrainedAdjacentAdjustment.Position;
            var originalPosition = affectedAdjustment.Position;
            var validPositions = new List<int>();
            var validPositionsByTarget = new List<int>();
            var affectedAdjustmentOriginalPositionDisabled = false;
            var willModeratePositionsBeApplied = false;
            // These compression-ratio bounds from the paired unconstrained adjustment frame the
            // target search: the search starts at the minimum with exclusive limits one below the
            // minimum and one above the maximum.
            var minValidPositionByTheOtherAdjustment =
                    MinValidPositionBasedOnTheOtherUnconstrainedAdjustment(_theOtherUnconstrainedAdjustment, _inputLevelCategory);
            var maxValidPositionByTheOtherAdjustment =
                    MaxValidPositionBasedOnTheOtherUnconstrainedAdjustment(_theOtherUnconstrainedAdjustment, _inputLevelCategory);
            // For example, with bounds 2 and 8 the search probes 2 with limits 1 and 9; if 2 is
            // too far below target it probes 5, and if 5 overshoots it probes 3, returning (2, 3,
            // 5) when 3 passes.
            var (smallPositionByTarget, smallValidPositionByTarget, bigValidPositionByTarget) =
                GetNarrowValidPositionRange(
                    minValidPositionByTheOtherAdjustment,
                    minValidPositionByTheOtherAdjustment - 1,
                    maxValidPositionByTheOtherAdjustment + 1);
            // A result of -1 means the search found no position passing the target and OCL check;
            // otherwise the start is one below the lowest passing position found between the last
            // failing lower limit and the passing one, then passed through LimitByLowerBound with
            // the ratio minimum.
            var validityStartPosition =
                (smallValidPositionByTarget == -1 ? -1
                // I need the position which is right before the match point where target is large enough(minValidPositionByTarget).
                : MinValidPositionByTarget(
                    (smallValidPositionByTarget + smallPositionByTarget) / 2,
                    smallPositionByTarget,
                    smallValidPositionByTarget
                 ) - 1).LimitByLowerBound(minValidPositionByTheOtherAdjustment);
            // The end is one above the highest passing position found between the passing one and
            // the exclusive upper limit; the first probe is the position right under that limit.
            var validityEndPosition =
                smallValidPositionByTarget == -1 ? -1
                : MaxValidPositionByTarget(
                    (bigValidPositionByTarget - 1),
                    smallValidPositionByTarget,
                    bigValidPositionByTarget
                ) + 1;
            validityEndPosition = validityEndPosition.LimitByUpperBound(maxValidPositionByTheOtherAdjustment);
            // Computed before the loop changes the unconstrained adjustment's enable flags, so it
            // compares the target window with what the unconstrained adjustment allowed on entry;
            // when the window is narrower on either side the paired adjustment is re-limited at
            // the end.
            var shouldModeratePositionBeApplied = validityEndPosition < _unconstrainedAdjustment.PositionMap.FindMaxEnabledPosition()
                                                    || validityStartPosition > _unconstrainedAdjustment.PositionMap.FindMinEnabledPosition();

            for (int i = 0; i < affectedAdjustment.PositionMap.OrderedPositionItems.Count; i++)
            {
                // Every position is re-enabled first so flags left by an earlier run are rebuilt
                // from the current window.
                _unconstrainedAdjustment.PositionMap[i].Enabled = true;
                affectedAdjustment.PositionMap[i].Enabled = true;

                if (i < validityStartPosition || i > validityEndPosition)
                {
                    // The current position stays enabled here so the adjustment is never sitting
                    // on a disabled position; it is moved and disabled after the loop.
                    if (i == originalPosition)
                    {
                        affectedAdjustmentOriginalPositionDisabled = true;
                        willModeratePositionsBeApplied = true;
                        continue;
                    }
                    else
                    {
                        _unconstrainedAdjustment.PositionMap[i].Enabled = false;
                        affectedAdjustment.PositionMap[i].Enabled = false;
                    }
                }
                else
                {
                    validPositionsByTarget.Add(i);
                    // The helper returns true when the position fails the ratio check, so isValid
                    // being true at the current position means the adjustment must move.
                    var isValid = ApplyCompressionRatioRuleToPosition(_theOtherAdjustment, affectedAdjustment, validPositions, i, _inputLevelCategory);
                    if (isValid && i == affectedAdjustment.Position)
                    {
                        willModeratePositionsBeApplied = true;
                    }
                }

                // Soft rules mirror each position's new enabled state onto the moderate adjustment
                // as it is decided.
                if (_inputLevelCategory == InputLevelCategory.Soft)
                {
                    UpdateModerateAndAllGainAdjustment(affectedAdjustment, i);
                }
            }
            if (willModeratePositionsBeApplied)
            {
                // When no position passes the target check there is nowhere to move, so the
                // current position is kept and the clone is synced to it; the paired adjustment is
                // not re-limited in this case.
                if (validPositionsByTarget.Count == 0)
                {
                    if (_inputLevelCategory == InputLevelCategory.Soft)
                    {
                        UpdateModerateAndAllGainAdjustment(affectedAdjustment, originalPosition);
                    }
                    _clonedAdjustment.PositionMap[affectedAdjustment.Position].Enabled = true;
                    _clonedAdjustment.Position = affectedAdjustment.Position;
                    return;
                }

                // Positions passing both checks are preferred; positions passing only the target
                // check are the fallback.
                AssignToClosestValidPosition(affectedAdjustment, validPositions, validPositionsByTarget);

                if (affectedAdjustmentOriginalPositionDisabled)
                {
                    // The unconstrained original position was left enabled in the loop and is
                    // disabled only now, after the move, followed by the event.
                    _unconstrainedAdjustment.PositionMap[originalPosition].Enabled = false;
                    UnconstrainedAdjustmentOriginalPositionDisabled?.Invoke(this, EventArgs.Empty);
                }

                if (_inputLevelCategory == InputLevelCategory.Soft)
                {
                    // Run for the original position after the move, since its enabled state on the
                    // affected adjustment may have just changed.
                    UpdateModerateAndAllGainAdjustment(affectedAdjustment, originalPosition);
                }
            }
            // The search left the clone on whichever position it probed last, so it is put back on
            // the affected adjustment's final position.
            _clonedAdjustment.PositionMap.OrderedPositionItems[affectedAdjustment.Position].Enabled = true;
            _clonedAdjustment.Position = affectedAdjustment.Position;

            if (shouldModeratePositionBeApplied)
            {
                // The changing and affected roles swap here: this adjustment becomes the limiting
                // one and the paired adjustment is limited against it.
                ApplyMusicCompressionRatio(affectedAdjustment, _theOtherAdjustment, isAppliedDuringAdjacentRule: true);
            }
        }

        /// <summary>
        /// Compression-ratio-only path: each position enabled on the target-based unconstrained
        /// adjustment is re-enabled on the affected adjustment and then checked against the
        /// changing adjustment's current gain, and a rejected current position moves to the nearest
        /// passing one.
        /// </summary>
        private void ApplyMusicCompressionRatio(
            IReadOnlyAdjustment<int> changingAdjustment,
            IAdjustment<int> affectedAdjustment,
            bool isAppliedDuringAdjacentRule = false)
        {
            var validPositions = new List<int>();
            var willModeratePositionsBeApplied = false;
            // During the adjacent path the bounds come from this rule's unconstrained adjustment
            // and the paired one is trimmed, and the input level is flipped because the adjustment
            // being limited is the paired, opposite-level one.
            var onCompressionRatioBasedAdjustment = isAppliedDuringAdjacentRule ? _unconstrainedAdjustment : _theOtherUnconstrainedAdjustment;
            var onTargetBasedAdjustment = isAppliedDuringAdjacentRule ? _theOtherUnconstrainedAdjustment : _unconstrainedAdjustment;
            var inputLevelCategory = isAppliedDuringAdjacentRule
                                        ?
                                        (_inputLevelCategory == InputLevelCategory.Soft ? 
                                        InputLevelCategory.Loud : 
                                        InputLevelCategory.Soft)
                                        : _inputLevelCategory;
            var minValidPositionByTheOtherAdjustment =
                MinValidPositionBasedOnTheOtherUnconstrainedAdjustment(onCompressionRatioBasedAdjustment, inputLevelCategory);
            var maxValidPositionByTheOtherAdjustment =
                MaxValidPositionBasedOnTheOtherUnconstrainedAdjustment(onCompressionRatioBasedAdjustment, inputLevelCategory);

            for (int i = 0; i < affectedAdjustment.PositionMap.OrderedPositionItems.Count; i++)
            {
                // Positions already disabled on the target-based adjustment are skipped, so their
                // state on the affected adjustment is left as it was.
                if (onTargetBasedAdjustment.PositionMap[i].Enabled)
                {
                    // Positions outside the ratio bounds are disabled only on the unconstrained
                    // adjustment here; on the affected adjustment they still go through the ratio
                    // check below.
                    if (i < minValidPositionByTheOtherAdjustment || i > maxValidPositionByTheOtherAdjustment)
                    {
                        onTargetBasedAdjustment.PositionMap[i].Enabled = false;
                    }

                    affectedAdjustment.PositionMap[i].Enabled = true;
                    var isValid = ApplyCompressionRatioRuleToPosition(changingAdjustment, affectedAdjustment, validPositions, i, inputLevelCategory);
                    if (isValid && i == affectedAdjustment.Position)
                    {
                        willModeratePositionsBeApplied = true;
                    }

                    if (inputLevelCategory == InputLevelCategory.Soft)
                    {
                        UpdateModerateAndAllGainAdjustment(affectedAdjustment, i);
                    }
                }
            }

            if (willModeratePositionsBeApplied)
            {
                if (inputLevelCategory == InputLevelCategory.Soft)
                {
                    UpdateModerateAndAllGainAdjustment(affectedAdjustment, affectedAdjustment.Position);
                }
                // No fallback list is passed, so if no position passed, the adjustment stays where
                // it is.
                AssignToClosestValidPosition(affectedAdjustment, validPositions);
            }
        }

        /// <summary>
        /// Syncs the cloned hearing aid with the source and copies the volume control index on
        /// every call; the cloned adjustments and modeled response provider are created only on the
        /// first call and re-fetched after the clone is reported changed.
        /// </summary>
        private void InitializeClonedAdjustments()
        {
            var vha = _musicFeature.ClonedVHA;
            _syncCloneWithSourceVirtualHearingAidUpdatesAction(vha);
            vha.GetComponent<IModelInputVolumeControl>().VolumeControlIndex = _volumeControl.VolumeControlIndex;

            if (_clonedAdjustment != null)
            {
                if (_isClonedVhaStateInvalid)
                {
                    // The existing provider is pointed at the new clone's modeling service rather
                    // than being recreated.
                    _modeledResponseProvider.UpdateModelingResponseService(vha.GetComponent<IModelingResponseService>());
                    var preset = vha.GetComponent<IMecoFeature>().FeaturePresets[_presetIndex];
                    // Soft rules work on the clone's moderate gain, matching the target check,
                    // which compares soft positions against the moderate target.
                    if (_inputLevelCategory == InputLevelCategory.Soft)
                    {
                        _clonedAdjustment = preset.GainModerate[_productChannelIndex];
                        _clonedAdjacentAdjustment = preset.GainModerate[_adjacentChannelIndex];
                    }
                    else if (_inputLevelCategory == InputLevelCategory.Loud)
                    {
                        _clonedAdjustment = preset.GainLoud[_productChannelIndex];
                        _clonedAdjacentAdjustment = preset.GainLoud[_adjacentChannelIndex];
                    }

                    // Cleared only after the re-fetch so a change reported meanwhile still
                    // triggers the next refresh.
                    _isClonedVhaStateInvalid = false;
                }

                return;
            }

            var modelingResponseService = vha.GetComponent<IModelingResponseService>();
            _modeledResponseProvider = _modeledResponseProviderFactory
                                        .CreateModeledResponseProvider(
                                            modelingResponseService,
                                            _productChannels,
                                            _inputLevelMap[_inputLevelCategory]);
            var feature = vha.GetComponent<IMecoFeature>().FeaturePresets[_presetIndex];
            if (_inputLevelCategory == InputLevelCategory.Soft)
            {
                _clonedAdjustment = feature.GainModerate[_productChannelIndex];
                _clonedAdjacentAdjustment = feature.GainModerate[_adjacentChannelIndex];
            }
            else if (_inputLevelCategory == InputLevelCategory.Loud)
            {
                _clonedAdjustment = feature.GainLoud[_productChannelIndex];
                _clonedAdjacentAdjustment = feature.GainLoud[_adjacentChannelIndex];
            }
            else
            {
                throw new InvalidOperationException("Input level of affected adjustment of music rule should be either soft or loud.");
            }
        }

        private IReadOnlyList<double> SoftThresholdDigitalValues
        {
            get
            {
                return ThreadSafe.LazyInit(ref _softThresholdDigitalValues, _softThresholdDigitalValuesProvider);
            }
        }
        private IReadOnlyList<double> LoudThresholdDigitalValues
        {
            get
            {
                return ThreadSafe.LazyInit(ref _loudThresholdDigitalValues, _loudThresholdDigitalValuesProvider);
            }
        }
        /// <summary>
        /// Not cached: the provider is called on every read, including once per DSP channel in each
        /// target check.
        /// </summary>
        private IReadOnlyList<double> OclThresholdValues
        {
            get
            {
                return _oclThresholdValuesProvider();
            }
        }

        /// <summary>
        /// Position passes when, for each DSP channel, the compression ratio computed from both
        /// thresholds and the two gains (the first parameter value of the probed position and of
        /// the changing adjustment's current position) passes IsValidCompressionRatio against the
        /// default maximum with a 0.000001 tolerance.
        /// </summary>
        private bool IsPositionValidBasedOnCompressionRatio(
            IReadOnlyAdjustment<int> changingAdjustment,
            IAdjustment<int> affectedAdjustment,
            int position,
            InputLevelCategory inputLevel)
        {
            Dictionary<int, double> limitedThreshold;
            Dictionary<int, double> limitingThreshold;
            var limitedGain = (double)affectedAdjustment.PositionMap[position].ParameterValues[0];
            var limitingGain = (double)changingAdjustment.PositionMap[changingAdjustment.Position].ParameterValues[0];

            // The soft side is always the limited one for a soft rule and the limiting one for a
            // loud rule, so the threshold pair follows the roles.
            if (inputLevel == InputLevelCategory.Soft)
            {
                limitedThreshold = _dspChannels.ToDictionary(ch => ch, ch => SoftThresholdDigitalValues[ch]);
                limitingThreshold = _dspChannels.ToDictionary(ch => ch, ch => LoudThresholdDigitalValues[ch]);
            }
            else
            {
                limitingThreshold = _dspChannels.ToDictionary(ch => ch, ch => SoftThresholdDigitalValues[ch]);
                limitedThreshold = _dspChannels.ToDictionary(ch => ch, ch => LoudThresholdDigitalValues[ch]);
            }

            return _dspChannels.Select(dspChannel =>
                Translators.GainLoudToSpeechCompressionRatioTranslator
                .CalculateCompressionRatio(limitedThreshold[dspChannel], limitedGain, limitingThreshold[dspChannel], limitingGain))
                .All(compressionRatio => compressionRatio.IsValidCompressionRatio(_defaultMaximumCompressionRatio, 0.000001));
        }

        /// <summary>
        /// Moves the clone to the position as a side effect, so callers must restore the clone's
        /// position afterwards.
        /// </summary>
        private bool IsPositionValidBasedOnTargetAndOCL(
           int position,
           out double differenceBetweenModeledGainAndTarget)
        {
            _clonedAdjustment.PositionMap[position].Enabled = true;
            _clonedAdjustment.Position = position;

            var modeledGain = _modeledResponseProvider.GetModeled2ccAverageGainLevel(_presetIndex, _productChannelIndex);
            // Soft positions are compared with the moderate target; loud positions with the loud
            // target.
            var targetInputLevel = _inputLevelCategory == InputLevelCategory.Soft ?
                                        InputLevelCategory.Moderate : _inputLevelCategory;
            var target2ccGainLevel = _targetProvider
                        .GetTargetAverage2ccGainLevel(targetInputLevel, _productChannelIndex);
            differenceBetweenModeledGainAndTarget = modeledGain - target2ccGainLevel;

            // The modeled gain must be below the OCL value minus the rule's digital threshold for
            // every DSP channel.
            var isModeledGainLessThanOCL = _dspChannels.Select(index => OclThresholdValues[index] -
                                                (_inputLevelCategory == InputLevelCategory.Soft ?
                                                SoftThresholdDigitalValues : LoudThresholdDigitalValues)[index])
                                                .All(a => modeledGain < a);

            // For example, a modeled 30 against a target 25 gives a difference of 5, within the
            // tolerance of 10, so the result depends only on the OCL check; the difference is
            // returned either way to steer the search.
            return Math.Abs(differenceBetweenModeledGainAndTarget) <= ToleranceRangeBetweenTargetAndModeledResponse & isModeledGainLessThanOCL;
        }

        /// <summary>
        /// Keeps the moderate adjustment's enabled state at a position equal to the soft
        /// adjustment's; in the adjacent path the unconstrained moderate and all-gain adjustments
        /// copy the unconstrained soft state first.
        /// </summary>
        private void UpdateModerateAndAllGainAdjustment(IAdjustment<int> softAdjustment, int position)
        {
            if (_isAdjacentChannelChanged)
            {
                _unconstrainedModerateAdjustment.PositionMap[position].Enabled = _unconstrainedAdjustment.PositionMap[position].Enabled;
                _allGainAdjustment.PositionMap[position].Enabled = _unconstrainedAdjustment.PositionMap[position].Enabled;
            }

            // If the moderate adjustment sits on a position that is becoming disabled, it is first
            // moved to the soft adjustment's current position, enabled on all three, so it is
            // never left on a disabled position.
            if (!softAdjustment.PositionMap[position].Enabled && _moderateAdjustment.Position == position)
            {
                _moderateAdjustment.PositionMap[softAdjustment.Position].Enabled = true;
                _unconstrainedModerateAdjustment.PositionMap[softAdjustment.Position].Enabled = true;
                _allGainAdjustment.PositionMap[softAdjustment.Position].Enabled = true;
                _moderateAdjustment.Position = softAdjustment.Position;
            }
            _moderateAdjustment.PositionMap[position].Enabled = softAdjustment.PositionMap[position].Enabled;
        }

        /// <summary>
        /// Picks the entry with the smallest distance from the current position; OrderBy is stable,
        /// so on a tie the earlier entry wins, e.g. from 5 with {3, 7} the result is 3 because the
        /// lists are built in ascending order.
        /// </summary>
        private static void AssignToClosestValidPosition(IAdjustment<int> affectedAdjustment,
                                                            IReadOnlyList<int> validPositions,
                                                            IReadOnlyList<int> validPositionsByTarget = null)
        {
            var originalPosition = affectedAdjustment.Position;
            int newPosition;
            if (validPositions.Count > 0)
            {
                newPosition = validPositions
                                .OrderBy(p => Math.Abs(p - originalPosition))
                                .First();
            }
            else if (validPositionsByTarget == null)
            {
                return;
            }
            else
            {
                newPosition = validPositionsByTarget.OrderBy(p => Math.Abs(p - originalPosition))
                            .First();
            }
            affectedAdjustment.PositionMap[newPosition].Enabled = true;
            affectedAdjustment.Position = newPosition;

            // The old position is disabled only when the adjustment actually moved.
            if (originalPosition != affectedAdjustment.Position)
            {
                affectedAdjustment.PositionMap[originalPosition].Enabled = false;
            }
        }

        /// <summary>
        /// Returns true when the position fails the compression-ratio check and false when it
        /// passes; failing positions are disabled except the current one, and passing ones are
        /// collected.
        /// </summary>
        private bool ApplyCompressionRatioRuleToPosition(IReadOnlyAdjustment<int> changingAdjustment,
                                                            IAdjustment<int> affectedAdjustment,
                                                            List<int> validPositions,
                                                            int position,
                                                            InputLevelCategory inputLevel)
        {
            if (!IsPositionValidBasedOnCompressionRatio(changingAdjustment, affectedAdjustment, position, inputLevel))
            {
                if (position != affectedAdjustment.Position)
                {
                    affectedAdjustment.PositionMap[position].Enabled = false;
                }
                return true;
            }

            validPositions.Add(position);
            return false;
        }

        /// <summary>
        /// Lowest allowed position from the paired unconstrained adjustment: the lower of its
        /// current position and its lowest enabled position, lowered for loud rules by the smallest
        /// per-channel threshold gap divided by the maximum ratio and floored, never below 0.
        /// </summary>
        private int MinValidPositionBasedOnTheOtherUnconstrainedAdjustment(IAdjustment<int> theOtherUnconstrainedAdjustment, InputLevelCategory inputLevel)
        {
            var otherAdjustmentMinEnabledPosition = theOtherUnconstrainedAdjustment.PositionMap.FindMinEnabledPosition();
            var minAllowablePositionBetweenTheseTwo = Math.Min(theOtherUnconstrainedAdjustment.Position, otherAdjustmentMinEnabledPosition);
            var softThreshold = _dspChannels.ToDictionary(ch => ch, ch => SoftThresholdDigitalValues[ch]);
            var loudThreshold = _dspChannels.ToDictionary(ch => ch, ch => LoudThresholdDigitalValues[ch]);
            var positionDifference = _dspChannels.Select(dspChannel => (int)Math.Floor((
                                            loudThreshold[dspChannel] - softThreshold[dspChannel])
                                                / _defaultMaximumCompressionRatio));

            if (inputLevel == InputLevelCategory.Soft)
                return minAllowablePositionBetweenTheseTwo;

            // For example, loud 60 and soft 40 with a maximum ratio of 3 give floor(20 / 3) = 6,
            // so a paired minimum of 10 yields 4.
            return Math.Max(0, minAllowablePositionBetweenTheseTwo - positionDifference.Min());
        }

        /// <summary>
        /// Highest allowed position: the higher of the paired adjustment's current and highest
        /// enabled position, raised for soft rules by the smallest per-channel gap and capped at
        /// the last position; strongThreshold holds the soft values and oclThreshold the loud ones.
        /// </summary>
        private int MaxValidPositionBasedOnTheOtherUnconstrainedAdjustment(IAdjustment<int> theOtherUnconstrainedAdjustment, InputLevelCategory inputLevel)
        {
            int otherAdjustmentMaxEnabledPosition = theOtherUnconstrainedAdjustment.PositionMap.FindMaxEnabledPosition();
            int maxAllowablePositionBetweenTheseTwo = Math.Max(theOtherUnconstrainedAdjustment.Position, otherAdjustmentMaxEnabledPosition);
            var strongThreshold = _dspChannels.ToDictionary(ch => ch, ch => SoftThresholdDigitalValues[ch]);
            var oclThreshold = _dspChannels.ToDictionary(ch => ch, ch => LoudThresholdDigitalValues[ch]);
            var positionDifference = _dspChannels.Select(dspChannel => (int)Math.Floor((
                                            oclThreshold[dspChannel] - strongThreshold[dspChannel])
                                                / _defaultMaximumCompressionRatio));

            if (inputLevel == InputLevelCategory.Soft)
                return Math.Min(_maxAdjustmentPosition, maxAllowablePositionBetweenTheseTwo + positionDifference.Min());

            return maxAllowablePositionBetweenTheseTwo;
        }

        /// <summary>
        /// Binary search for the lowest passing position between a lower limit and bigValid, which
        /// is known to pass; each passing probe becomes the new upper end until the gap closes.
        /// </summary>
        private int MinValidPositionByTarget(int i, int small, int bigValid)
        {
            if (small >= bigValid - 1)
            {
                return bigValid;
            }
            if (IsPositionValidBasedOnTargetAndOCL(i, out _))
            {
                // I check whether position (i-1) is the border point of valid-invalid
                // Because it was not checked in previous steps, I check it here.
                return (i > small + 1) ? MinValidPositionByTarget((small + i) / 2, small, i) : i;
            }

            // A failing probe becomes the new lower limit, so the search moves toward bigValid.
            return MinValidPositionByTarget((i + bigValid) / 2, i, bigValid);
        }

        /// <summary>
        /// Mirror of the minimum search: finds the highest passing position between smallValid and
        /// an exclusive upper limit big, moving up on a pass and down on a failure.
        /// </summary>
        private int MaxValidPositionByTarget(int i, int smallValid, int big)
        {
            if (smallValid >= big - 1)
            {
                return smallValid;
            }
            if (IsPositionValidBasedOnTargetAndOCL(i, out _))
            {
                return (i < big - 1) ? MaxValidPositionByTarget((i + big) / 2, i, big) : i;
            }

            return MaxValidPositionByTarget((i + smallValid) / 2, smallValid, i);
        }

        /// <summary>
        /// Searches between exclusive limits for any one position passing the target and OCL check,
        /// returning -1 as the middle value when the limits meet without one.
        /// </summary>
        private (int smallPositionByTarget, int smallValidPositionByTarget, int bigValidPositionByTarget) GetNarrowValidPositionRange(int i, int small, int big)
        {
            if (small >= big - 1)
            {
                return (small, -1, big);
            }
            if (IsPositionValidBasedOnTargetAndOCL(i, out var targetGainLevel))
            {
                return (small, i, big);
            }

            // A difference at or below minus the tolerance means too little gain, so the search
            // moves above the probe; any other failure, too much gain or an OCL breach, moves it
            // below.
            if (!(targetGainLevel > -ToleranceRangeBetweenTargetAndModeledResponse))
            {
                return GetNarrowValidPositionRange((i + big) / 2, i, big);
            }

            return GetNarrowValidPositionRange((small + i) / 2, small, i);
        }
    }
}
