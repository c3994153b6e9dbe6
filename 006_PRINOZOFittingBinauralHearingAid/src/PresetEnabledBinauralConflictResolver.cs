/*
 * The resolver handles two preset-rotation flags. GetConflicts reports at most one user-facing
 * conflict, for preset four in rotation, labelled under Memories. Resolve then copies the chosen
 * side's value onto the other aid. ResolveAutomatically works on a different flag, custom preset
 * in rotation, and has the manager set it to true without regard to side.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class PresetEnabledBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
    {
        private readonly BinauralConflictManager _manager;

        public PresetEnabledBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }
        /// <summary>
        /// Returns an empty list, never null, when the two positions agree.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts()
        {
            var conflicts = new List<Conflict>();
            var conflict = _manager.GetConflictBetweenTwoAdjustmentPositions(PresetFourInRotation);

            if (conflict != null)
            {
                // The manager returns an unlabelled conflict, so its name and category are filled
                // in here before it is handed out.
                SetUpConflictParameters(conflict);
                conflicts.Add(conflict);
            }

            return conflicts;
        }

        /// <summary>
        /// The chosen side acts as master for the preset-four flag only.
        /// </summary>
        public void Resolve(Side sideChosen) => _manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, PresetFourInRotation);

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            // sideToCopyIntoFirstFitDevice is ignored, and only the custom-preset flag is touched
            // here, not preset four.
            _manager.AutoResolveBoolVhaAdjustmentPositionsAsTrue(CustomPresetInRotation);
        }

        private static void SetUpConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.MemoryFourInRotation;
            conflict.PairingConflictCategory = PairingConflictCategory.Memories;
        }

        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IPresetEnabledFeature>() &&
                                                               _manager.RightAid.IsComponentSupported<IPresetEnabledFeature>();

        /// <summary>
        /// Yields null when the aid lacks IPresetEnabledFeature.
        /// </summary>
        private static IAdjustment<bool> PresetFourInRotation(IVirtualHearingAid aid) => aid.GetComponent<IPresetEnabledFeature>()?.IsPresetFourInRotation;

        private static IAdjustment<bool> CustomPresetInRotation(IVirtualHearingAid aid) => aid.GetComponent<IPresetEnabledFeature>()?.IsCustomPresetInRotation;
    }
}
