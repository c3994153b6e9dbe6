/*
 * Automatically aligns the fast compressor gain of each Meco feature preset across the left and
 * right hearing aids. ResolveAutomatically hands a lambda to BinauralConflictManager, which
 * supplies the preset indexes, both aids and an optional master side. ResolvePresetConflicts then
 * fetches each preset's adjustment from both aids and applies a rule chosen by tier. A pair where
 * both aids are flagship gets one rule and a pair where neither is flagship gets the other; a
 * mixed-tier pair is left unchanged.
 */
using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using Data = PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class MecoBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public MecoBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public void ResolveAutomatically(Data.Side? sideToCopyIntoFirstFitDevice)
        {
            // The lambda only forwards its arguments to ResolvePresetConflicts; the manager
            // decides which preset indexes are passed in.
            _manager.AutoResolveVhaPresetAdjustmentPositionsBySpecialRule((indexes, left, right, master) => ResolvePresetConflicts(indexes, left, right, master), sideToCopyIntoFirstFitDevice);
        }

        private static void ResolvePresetConflicts(IReadOnlyCollection<int> indexes, IVirtualHearingAid leftAid, IVirtualHearingAid rightAid, Data.Side? masterSide)
        {
            foreach (var presetIndex in indexes)
            {
                // Returns null when the aid yields no Meco component. A preset is skipped only
                // when both sides come back null.
                var leftFastCompressorAdjustment = GetFastCompressorAdjustment(presetIndex, leftAid);
                var rightFastCompressorAdjustment = GetFastCompressorAdjustment(presetIndex, rightAid);
                if (leftFastCompressorAdjustment == null && rightFastCompressorAdjustment == null)
                {
                    continue;
                }

                // Tier comes from each aid's configuration. A flagship aid paired with a
                // non-flagship one matches neither branch, so that preset keeps its differing
                // values.
                if (leftAid.HearingAidConfiguration.Tier == Tier.Flagship && rightAid.HearingAidConfiguration.Tier == Tier.Flagship)
                {
                    FlagshipFastCompressorAutoConflictResolver(leftFastCompressorAdjustment, rightFastCompressorAdjustment);
                }
                else if (leftAid.HearingAidConfiguration.Tier != Tier.Flagship && rightAid.HearingAidConfiguration.Tier != Tier.Flagship)
                {
                    NonFlagshipFastCompressorAutoConflictResolver(leftFastCompressorAdjustment, rightFastCompressorAdjustment);
                }
            }
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IMecoFeature>() && _manager.RightAid.IsComponentSupported<IMecoFeature>();
        }

        private static void FlagshipFastCompressorAutoConflictResolver(IAdjustment<int> leftFastCompressorAdjustment, IAdjustment<int> rightFastCompressorAdjustment)
        {
            // Equal positions, including both at 0, cause no write.
            if (leftFastCompressorAdjustment.Position == rightFastCompressorAdjustment.Position)
            {
                return;
            }

            // if both are on at different positions, set both to position 2
            if (leftFastCompressorAdjustment.Position != 0 && rightFastCompressorAdjustment.Position != 0)
            {
                rightFastCompressorAdjustment.Position = 2;
                leftFastCompressorAdjustment.Position = 2;
                return;
            }

            // otherwise, one is off, so set both to the position of the one that is on
            if (leftFastCompressorAdjustment.Position != 0)
            {
                rightFastCompressorAdjustment.Position = leftFastCompressorAdjustment.Position;
            }
            else
            {
                leftFastCompressorAdjustment.Position = rightFastCompressorAdjustment.Position;
            }
        }

        private static void NonFlagshipFastCompressorAutoConflictResolver(IAdjustment<int> leftFastCompressorAdjustment, IAdjustment<int> rightFastCompressorAdjustment)
        {
            // Any mismatch, not only off against on, ends with both at 1; for example, left 0 and
            // right 2 become 1 and 1.
            if (leftFastCompressorAdjustment.Position != rightFastCompressorAdjustment.Position)
            {
                // if one is off and one is on, set both to On
                leftFastCompressorAdjustment.Position = 1;
                rightFastCompressorAdjustment.Position = 1;
            }
        }

        /// <summary>
        /// Indexes FeaturePresets directly, so presetIndex must be within its range. The
        /// null-conditional returns null instead of indexing when GetComponent yields no Meco
        /// feature.
        /// </summary>
        private static IAdjustment<int> GetFastCompressorAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            var mecoFeature = aid.GetComponent<IMecoFeature>();
            return mecoFeature?.FeaturePresets[presetIndex].FastCompressorGain;
        }
    }
}
