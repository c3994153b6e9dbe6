/*
 * Reconciles advanced-environment-classification settings between the left and right aids through
 * the shared BinauralConflictManager. Manual resolution copies each preset's binaural
 * speech-in-noise gain-reduction flag from the chosen master aid to the other aid, or forces both
 * flags off when either aid has the on position disabled. GetConflicts reports nothing. Automatic
 * resolution first aligns the per-preset gain-reduction level and flag, and then asks the manager
 * to turn on the wind, machine and music ear-to-ear flags. It finally sets motion adaptation on
 * for both aids when they disagree. Support requires the feature on both aids.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;

public class AdvancedEnvironmentClassificationConflictResolver : IBinauralConflictResolver,
    IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
{
    private readonly BinauralConflictManager _manager;

    public AdvancedEnvironmentClassificationConflictResolver(BinauralConflictManager manager)
    {
        _manager = manager;
    }

    /// <summary>
    /// Always yields an empty sequence, so this resolver never lists conflicts of its own even
    /// though it can resolve them.
    /// </summary>
    public IEnumerable<Conflict> GetConflicts()
    {
        return Enumerable.Empty<Conflict>();
    }

    public void Resolve(Side sideChosen)
    {
        _manager.ResolveConflictBetweenTwoPresetAdjustmentPositionsByRules(sideChosen,
            ResolveBnrConflictsWithChosenSide, null);
    }

    /// <summary>
    /// Runs once per preset index supplied by the manager. If either aid or either adjustment is
    /// missing, or the two positions already match, nothing changes.
    /// </summary>
    private static void ResolveBnrConflictsWithChosenSide(int presetIndex,
        IVirtualHearingAid? masterAid, IVirtualHearingAid? slaveAid)
    {
        var masterAdjustment = masterAid is null
            ? null
            : masterAid.GetComponent<IAdvancedEnvironmentClassificationFeature>().FeaturePresets[presetIndex]
                .IsBinauralSpeechInNoiseGainReductionEnabled;
        var slaveAdjustment = slaveAid is null
            ? null
            : slaveAid.GetComponent<IAdvancedEnvironmentClassificationFeature>().FeaturePresets[presetIndex]
                .IsBinauralSpeechInNoiseGainReductionEnabled;

        if (masterAdjustment is null || slaveAdjustment is null)
            return;
        if (masterAdjustment.Position == slaveAdjustment.Position)
            return;
        // If either side cannot take the on position, both are forced off rather than leaving the
        // aids split. For example, a master set to true with the slave's true position disabled
        // ends as false on both sides.
        if (!masterAdjustment.PositionMap[true].Enabled || !slaveAdjustment.PositionMap[true].Enabled)
        {
            masterAdjustment.SetPositionEvenIfDisabled(false);
            slaveAdjustment.SetPositionEvenIfDisabled(false);
            return;
        }

        // SetPositionEvenIfDisabled makes the slave follow the master even when the slave
        // adjustment is currently disabled.
        slaveAdjustment.SetPositionEvenIfDisabled(masterAdjustment.Position);
    }

    public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
    {
        _manager.AutoResolveVhaPresetAdjustmentPositionsBySpecialRule(ResolvePresetConflicts,
            sideToCopyIntoFirstFitDevice);

        // since alle hearing systems can potentially have different AEC frequency change labels, 
        // we need to handle the frequency change settings IN the AEC feature, and not relying on a dependent feature
        _manager.TurnOnBoolAdjustment(WindE2EAdjustment);
        _manager.TurnOnBoolAdjustment(MachineE2EAdjustment);
        _manager.TurnOnBoolAdjustment(MusicE2EAdjustment);
        // Any disagreement in motion adaptation is resolved by turning it on for both aids.
        // Missing adjustments are skipped.
        _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule(ResolveMotionAdaptationConflicts,
            GetMotionAdaptationAdjustment, null);
    }

    /// <summary>
    /// Both aids are handled for each preset index. A tier difference, or frequency translation
    /// turned on for either side, forces the binaural reduction off on both sides. Otherwise, if
    /// either side has it on, the level is aligned first and then the flag. The order matters
    /// because the level step reads the master's flag before that flag is synchronised.
    /// </summary>
    private static void ResolvePresetConflicts(IReadOnlyCollection<int> indexes, IVirtualHearingAid leftAid,
        IVirtualHearingAid rightAid, Side? masterSide)
    {
        // The tier is compared once per call, and it applies to every preset index.
        var isTierEqual = leftAid.HearingAidConfiguration.Tier == rightAid.HearingAidConfiguration.Tier;
        foreach (var presetIndex in indexes)
        {
            var leftGainReductionLevelAdjustment = SpeechInNoiseGainReductionLevelAdjustment(presetIndex, leftAid);
            var rightGainReductionLevelAdjustment = SpeechInNoiseGainReductionLevelAdjustment(presetIndex, rightAid);
            var leftGainReductionEnabledAdjustment =
                IsBinauralSpeechInNoiseGainReductionEnabledAdjustment(presetIndex, leftAid);
            var rightGainReductionEnabledAdjustment =
                IsBinauralSpeechInNoiseGainReductionEnabledAdjustment(presetIndex, rightAid);

            var leftFrequencyTranslationEnabledAdjustment =
                FrequencyTranslationEnabledAdjustment(presetIndex, leftAid);
            var rightFrequencyTranslationEnabledAdjustment =
                FrequencyTranslationEnabledAdjustment(presetIndex, rightAid);

            // Presets where either aid lacks the gain-reduction flag are skipped entirely,
            // including the frequency-translation check.
            if (leftGainReductionEnabledAdjustment is not null && rightGainReductionEnabledAdjustment is not null)
            {
                // Frequency translation on either side rules out the binaural reduction for that
                // preset. FrequencyTranslationEnabledAdjustment can return null, which counts as
                // off.
                if (!isTierEqual || leftFrequencyTranslationEnabledAdjustment?.Position == true ||
                    rightFrequencyTranslationEnabledAdjustment?.Position == true)
                {
                    leftGainReductionEnabledAdjustment.SetPositionEvenIfDisabled(false);
                    rightGainReductionEnabledAdjustment.SetPositionEvenIfDisabled(false);
                }
                else if (leftGainReductionEnabledAdjustment.Position || rightGainReductionEnabledAdjustment.Position)
                {
                    // The level is only aligned when both level adjustments exist and are enabled.
                    // The flag is synchronised either way.
                    if (leftGainReductionLevelAdjustment is not null &&
                        rightGainReductionLevelAdjustment is not null &&
                        leftGainReductionLevelAdjustment.Enabled &&
                        rightGainReductionLevelAdjustment.Enabled)
                    {
                        SetSpeechInNoiseGainReductionLevel(leftGainReductionEnabledAdjustment,
                            rightGainReductionEnabledAdjustment,
                            leftGainReductionLevelAdjustment, rightGainReductionLevelAdjustment, masterSide);
                    }
                    SetIsBinauralSpeechInNoiseGainReductionEnabled(leftGainReductionEnabledAdjustment,
                        rightGainReductionEnabledAdjustment, masterSide);
                }
            }
        }
    }

    private static void ResolveMotionAdaptationConflicts(IAdjustment<bool>? left, IAdjustment<bool>? right,
        Side? masterSide)
    {
        if (left is null || right is null)
        {
            return;
        }

        if (left.Position != right.Position)
        {
            left.Position = true;
            right.Position = true;
        }
    }

    public bool IsConflictResolverSupportedBinaurally()
    {
        return _manager.LeftAid.IsComponentSupported<IAdvancedEnvironmentClassificationFeature>()
               && _manager.RightAid.IsComponentSupported<IAdvancedEnvironmentClassificationFeature>();
    }

    private static void SetSpeechInNoiseGainReductionLevel(
        IAdjustment<bool> leftGainReductionEnabledAdjustment,
        IAdjustment<bool> rightGainReductionEnabledAdjustment,
        IAdjustment<int> leftGainReductionLevelAdjustment,
        IAdjustment<int> rightGainReductionLevelAdjustment, Side? masterSide)
    {
        // Without a master, both sides move to the smaller level, with a zero on one side ignored
        // in favour of the other. For example, 0 and 3 give 3, 2 and 5 give 2, and 0 and 0 give 0.
        // Each side is changed only if its own ordered positions contain the result.
        if (masterSide is null)
        {
            var leftPosition = leftGainReductionLevelAdjustment.Position;
            var rightPosition = rightGainReductionLevelAdjustment.Position;

            int minPosition;
            if (leftPosition == 0)
                minPosition = rightPosition;
            else if (rightPosition == 0)
                minPosition = leftPosition;
            else
                minPosition = leftPosition < rightPosition ? leftPosition : rightPosition;

            if (rightGainReductionLevelAdjustment.PositionMap.OrderedPositions.Contains(minPosition) &&
                rightGainReductionLevelAdjustment.Position != minPosition)
                rightGainReductionLevelAdjustment.Position = minPosition;
            if (leftGainReductionLevelAdjustment.PositionMap.OrderedPositions.Contains(minPosition) &&
                leftGainReductionLevelAdjustment.Position != minPosition)
                leftGainReductionLevelAdjustment.Position = minPosition;
        }
        else
        {
            var masterGainReductionEnabledAdjustment = masterSide == Side.Left
                ? leftGainReductionEnabledAdjustment
                : rightGainReductionEnabledAdjustment;
            // If the master has binaural reduction off, the slave's level is left as it is.
            if (!masterGainReductionEnabledAdjustment.Position) return;

            var masterLevelAdjustment = masterSide == Side.Left
                ? leftGainReductionLevelAdjustment
                : rightGainReductionLevelAdjustment;
            var slaveLevelAdjustment = masterSide == Side.Left
                ? rightGainReductionLevelAdjustment
                : leftGainReductionLevelAdjustment;

            // The master's level is copied only when the slave's position map offers that exact
            // value. Otherwise the slave keeps its level.
            if (slaveLevelAdjustment.PositionMap.ContainsPosition(masterLevelAdjustment.Position))
                slaveLevelAdjustment.Position = masterLevelAdjustment.Position;
        }
    }

    private static void SetIsBinauralSpeechInNoiseGainReductionEnabled(
        IAdjustment<bool> leftGainReductionEnabledAdjustment,
        IAdjustment<bool> rightGainReductionEnabledAdjustment, Side? masterSide)
    {
        // With a master, the slave's flag follows it even if the slave adjustment is disabled, so
        // a master that is off turns the slave off. Without a master, either side being on
        // re-enables both sides and switches both on.
        if (masterSide is not null)
        {
            var masterAdjustment = masterSide == Side.Left
                ? leftGainReductionEnabledAdjustment
                : rightGainReductionEnabledAdjustment;
            var slaveAdjustment = masterSide == Side.Left
                ? rightGainReductionEnabledAdjustment
                : leftGainReductionEnabledAdjustment;

            slaveAdjustment.SetPositionEvenIfDisabled(masterAdjustment.Position);
        }
        else
        {
            if (leftGainReductionEnabledAdjustment.Position || rightGainReductionEnabledAdjustment.Position)
            {
                leftGainReductionEnabledAdjustment.Enabled = true;
                rightGainReductionEnabledAdjustment.Enabled = true;
                leftGainReductionEnabledAdjustment.Position = true;
                rightGainReductionEnabledAdjustment.Position = true;
            }
        }
    }

    /// <summary>
    /// Returns null when the aid has no classification feature. The preset index is used as given,
    /// without a bounds check.
    /// </summary>
    private static IAdjustment<int>? SpeechInNoiseGainReductionLevelAdjustment(int presetIndex, IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()
            ?.FeaturePresets[presetIndex].SpeechInNoiseGainReductionLevel;
    }

    private static IAdjustment<bool>? IsBinauralSpeechInNoiseGainReductionEnabledAdjustment(int presetIndex,
        IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[presetIndex]
            .IsBinauralSpeechInNoiseGainReductionEnabled;
    }

    /// <summary>
    /// A null result here is treated by the preset rule as frequency translation being off.
    /// </summary>
    private static IAdjustment<bool>? FrequencyTranslationEnabledAdjustment(int presetIndex, IVirtualHearingAid aid)
    {
        return aid.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[presetIndex]
            .IsFrequencyTranslationEnabled;
    }

    /// <summary>
    /// Getters such as this one are handed to TurnOnBoolAdjustment and return null when the aid
    /// lacks the classification feature.
    /// </summary>
    private static IAdjustment<bool>? WindE2EAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsWindEarToEarEnabled;
    }

    private static IAdjustment<bool>? MachineE2EAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsMachineEarToEarEnabled;
    }

    private static IAdjustment<bool>? MusicE2EAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsMusicEarToEarEnabled;
    }

    private static IAdjustment<bool>? GetMotionAdaptationAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.ImuMotionAdaptationEnabled;
    }

    private static IAdjustment<bool>? IsDamNoiseReductionEnabledAdjustment(int presetIndex, IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()
            ?.FeaturePresets[presetIndex].UseDamNoiseReduction;
    }
}
