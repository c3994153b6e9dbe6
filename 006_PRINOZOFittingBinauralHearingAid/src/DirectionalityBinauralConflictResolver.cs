/*
 * Reconciles directionality settings between the left and right aids. GetConflicts gathers
 * per-preset directionality-mode conflicts plus aid-wide switching and time-constant conflicts.
 * Resolve copies all of these, plus immersion directionality, from the chosen side to the other.
 * ResolveAutomatically instead asks the manager to turn on ear-to-ear directionality and set
 * immersion directionality true. It also disables DNN-based directionality on one aid wherever the
 * other aid lacks it for a preset. The static selectors at the end read each adjustment from an
 * aid and yield null when the directionality component is absent.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class DirectionalityBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
    {
        private readonly BinauralConflictManager _manager;

        public DirectionalityBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public IEnumerable<Conflict> GetConflicts()
        {
            // The returned list is appended to below, so the two aid-wide conflicts follow the
            // per-preset ones.
            var list = _manager.GetConflictBetweenTwoPresetAdjustmentPositions<DirectionalityMode>(DirectionalityMode);
            foreach (var item in list)
            {
                SetUpDirectionalityModeConflictParameters(item);
            }

            var directionalitySwitchingConflict = _manager.GetConflictBetweenTwoAdjustmentPositions<int>(SwitchingAdjustment);
            // A null result means no conflict for this adjustment and adds nothing; the same holds
            // for time constants below.
            if (directionalitySwitchingConflict != null)
            {
                SetUpDirectionalitySwitchingConflictParameters(directionalitySwitchingConflict);
                list.Add(directionalitySwitchingConflict);
            }

            var directionalityTimeConstantsConflict = _manager.GetConflictBetweenTwoAdjustmentPositions<int>(TimeConstantsAdjustment);
            if (directionalityTimeConstantsConflict != null)
            {
                SetUpDirectionalityTimeConstantsConflictParameters(directionalityTimeConstantsConflict);
                list.Add(directionalityTimeConstantsConflict);
            }

            return list;
        }

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            // The three calls act on different adjustments: the aid-wide ear-to-ear flag, the
            // per-preset immersion flag, then the per-preset DNN rule with the given side.
            _manager.TurnOnBoolAdjustment(DirectionalityE2E);
            _manager.AutoResolveBoolVhaPresetAdjustmentPositionsAsTrue(ImmersionDirectionalityEnabledAdjustment);
            _manager.AutoResolveVhaPresetAdjustmentPositionsBySpecialRule(ResolvePresetConflicts, sideToCopyIntoFirstFitDevice);
        }

        public void Resolve(Side sideChosen)
        {
            IVirtualHearingAid aid = ((sideChosen == Side.Left) ? _manager.LeftAid : _manager.RightAid);
            // Snapshot of the chosen aid's DNN spatial-awareness positions, taken before any
            // copying so they can be written back afterwards.
            var list = new List<KeyValuePair<IAdjustment<bool>, bool?>>();
            // Preset 0 is probed to see whether this aid exposes the adjustment at all; if not,
            // nothing is captured.
            if (DnnSpatialAwarenessAdjustment(0, aid) != null)
            {
                foreach (int productPreset in aid.PresetConfiguration.ProductPresets)
                {
                    IAdjustment<bool> adjustment = DnnSpatialAwarenessAdjustment(productPreset, aid);
                    // A null adjustment is kept with a null value and skipped when restoring.
                    list.Add(new KeyValuePair<IAdjustment<bool>, bool?>(adjustment, adjustment?.Position));
                }
            }

            // The chosen aid is the master: its per-preset immersion and mode values, then its
            // switching and time constants, are copied onto the other aid.
            _manager.SetSlavePresetAdjustmentPositionToMatchMaster(sideChosen, ImmersionDirectionalityEnabledAdjustment);
            _manager.SetSlavePresetAdjustmentPositionToMatchMaster(sideChosen, DirectionalityMode);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, SwitchingAdjustment);
            _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, TimeConstantsAdjustment);
            // The captured values are written back to the chosen aid's own adjustments, undoing
            // any change the copy steps made to them.
            if (list.Any((KeyValuePair<IAdjustment<bool>, bool?> x) => x.Value.HasValue))
            {
                foreach (var item in list)
                {
                    bool? value = item.Value;
                    if (value.HasValue)
                    {
                        item.Key.TrySetPosition(value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each of the three setup helpers labels a conflict with its adjustment and files it under
        /// the directionality category.
        /// </summary>
        private static void SetUpDirectionalityModeConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.DirectionalityMode;
            conflict.PairingConflictCategory = PairingConflictCategory.Directionality;
        }

        private static void SetUpDirectionalitySwitchingConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.DirectionalitySwitching;
            conflict.PairingConflictCategory = PairingConflictCategory.Directionality;
        }

        private static void SetUpDirectionalityTimeConstantsConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.DirectionalityTimeConstants;
            conflict.PairingConflictCategory = PairingConflictCategory.Directionality;
        }

        private static void ResolvePresetConflicts(IReadOnlyCollection<int> indexes, IVirtualHearingAid leftAid,
            IVirtualHearingAid rightAid, Side? masterSide)
        {
            // The DNN-based setting is read-only here, so it is changed through
            // DisableDnnDirectionality. masterSide is not used: if either aid lacks the setting
            // for a preset, the other aid's DNN directionality is disabled for that preset, so
            // neither side keeps it alone.
            foreach (var feature in indexes)
            {
                var dnnBasedDirectionalityAdjustment = DnnBasedDirectionalityAdjustment(feature, leftAid);
                var dnnBasedDirectionalityAdjustment2 = DnnBasedDirectionalityAdjustment(feature, rightAid);
                if (dnnBasedDirectionalityAdjustment == null)
                {
                    rightAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[feature].DisableDnnDirectionality();
                }

                if (dnnBasedDirectionalityAdjustment2 == null)
                {
                    leftAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[feature].DisableDnnDirectionality();
                }
            }
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IDirectionalityFeature>() && _manager.RightAid.IsComponentSupported<IDirectionalityFeature>();
        }

        private static IAdjustment<DirectionalityMode> DirectionalityMode(int presetIndex, IVirtualHearingAid aid)
        {
            // The extra null check after the indexer lets a missing preset entry yield null too.
            return aid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex]?.DirectionalityMode;
        }

        private static IAdjustment<int> SwitchingAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.DirectionalSwitching;
        }

        private static IAdjustment<int> TimeConstantsAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.DirectionalTimeConstant;
        }

        private static IAdjustment<bool> DirectionalityE2E(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.IsDirectionalityEarToEarEnabled;
        }

        private static IAdjustment<bool> ImmersionDirectionalityEnabledAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex]
                .IsImmersionDirectionalityEnabled;
        }

        private static IReadOnlyAdjustment<bool> DnnBasedDirectionalityAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex]
                .DnnBasedDirectionalityEnabled;
        }

        /// <summary>
        /// Its positions are the ones saved and restored by Resolve.
        /// </summary>
        private static IAdjustment<bool> DnnSpatialAwarenessAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            return aid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex]
                .IsDnnBasedSpatialAwarenessEnabled;
        }
    }
}
