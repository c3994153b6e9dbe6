/*
 * For every memory position configured on the right aid, the resolver asks the shared
 * BinauralConflictManager to settle the memory-change indicator pair by making the slave side
 * match the master side. The caller must supply a side. The resolver counts as supported only when
 * both aids expose the indicators feature.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class MemoryIndicatorsStimulusAutomaticConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public MemoryIndicatorsStimulusAutomaticConflictResolver(BinauralConflictManager manager) => _manager = manager;

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            // A side is required, because its Value is read inside the loop and a null Nullable
            // would throw there.
            sideToCopyIntoFirstFitDevice.ThrowIfHasNoValue(nameof(sideToCopyIntoFirstFitDevice));

            // Only the right aid's preset keys are visited, so a memory position that exists only
            // on the left aid is never resolved.
            foreach (int memoryPosition in _manager.RightAid.PresetConfiguration.Keys)
            {
                _manager.AutoResolveIndicatorConflictBySpecialRule(
                    ResolveMemoryIndicatorStimulus,
                    sideToCopyIntoFirstFitDevice.Value,
                    new IndicatorKey(IndicatorEvent.MemoryChange, memoryPosition));
            }
        }

        /// <summary>
        /// The manager calls this once per memory position, and it aligns four properties in turn:
        /// enabled state, style, frequency and phrase.
        /// </summary>
        private static void ResolveMemoryIndicatorStimulus(IIndicator leftIndicator, IIndicator rightIndicator, Side masterSide)
        {
            BinauralConflictManager.SetSlaveIndicatorAdjustmentPositionToMatchMaster(masterSide, leftIndicator, rightIndicator, i => i.Enabled);
            BinauralConflictManager.SetSlaveIndicatorAdjustmentPositionToMatchMaster(masterSide, leftIndicator, rightIndicator, i => i.IndicatorStyle);
            BinauralConflictManager.SetSlaveIndicatorAdjustmentPositionToMatchMaster(masterSide, leftIndicator, rightIndicator, i => i.Frequency);
            BinauralConflictManager.SetSlaveIndicatorAdjustmentPositionToMatchMaster(masterSide, leftIndicator, rightIndicator, i => i.IndicatorPhrase);
        }

        /// <summary>
        /// Both aids must expose IIndicatorsFeature. If either lacks it, the resolver reports
        /// unsupported.
        /// </summary>
        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IIndicatorsFeature>() && _manager.RightAid.IsComponentSupported<IIndicatorsFeature>();
    }
}
