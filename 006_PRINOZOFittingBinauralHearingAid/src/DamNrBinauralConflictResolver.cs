/*
 * Keeps the DAM noise-reduction switch of each preset consistent between the left and right aids,
 * with frequency translation taking priority. It raises no conflicts itself: both Resolve and
 * ResolveAutomatically pass the side to the manager together with a per-preset rule. That rule
 * first forces noise reduction off on both aids for any preset where either aid has frequency
 * translation on. It then copies the master side's value onto the other aid if the two still
 * differ.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class DamNrBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
    {
        private readonly BinauralConflictManager _manager;

        public DamNrBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Always empty; disagreements are settled by ResolvePresetConflicts instead.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts()
        {
            return Enumerable.Empty<Conflict>();
        }

        public void Resolve(Side sideChosen)
        {
            // A manual choice runs the same rule, with the chosen side as master.
            ResolveAutomatically(sideChosen);
        }

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaPresetAdjustmentPositionsBySpecialRule(ResolvePresetConflicts, sideToCopyIntoFirstFitDevice);
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            // Requires the environment-classification component on both aids, since the
            // noise-reduction adjustment is read from it.
            return _manager.LeftAid.IsComponentSupported<IAdvancedEnvironmentClassificationFeature>() && _manager.RightAid.IsComponentSupported<IAdvancedEnvironmentClassificationFeature>();
        }

        private static void ResolvePresetConflicts(IReadOnlyCollection<int> indexes, IVirtualHearingAid leftAid,
            IVirtualHearingAid rightAid, Side? masterSide)
        {
            // Each element is a preset index, despite the loop variable's name.
            foreach (var feature in indexes)
            {
                var isDamNoiseReductionEnabledAdjustment = IsDamNoiseReductionEnabledAdjustment(feature, leftAid);
                var isDamNoiseReductionEnabledAdjustment2 = IsDamNoiseReductionEnabledAdjustment(feature, rightAid);
                var frequencyTranslationEnabledAdjustment = FrequencyTranslationEnabledAdjustment(feature, leftAid);
                var frequencyTranslationEnabledAdjustment2 = FrequencyTranslationEnabledAdjustment(feature, rightAid);
                // Both aids must expose the noise-reduction adjustment for the preset. A missing
                // frequency-translation adjustment counts as off.
                if (isDamNoiseReductionEnabledAdjustment != null && isDamNoiseReductionEnabledAdjustment2 != null)
                {
                    // Frequency translation on either side wins: noise reduction is switched off
                    // on both aids for this preset, even where the adjustment is disabled.
                    if (frequencyTranslationEnabledAdjustment?.Position == true || frequencyTranslationEnabledAdjustment2?.Position == true)
                    {
                        isDamNoiseReductionEnabledAdjustment.SetPositionEvenIfDisabled(false);
                        isDamNoiseReductionEnabledAdjustment2.SetPositionEvenIfDisabled(false);
                    }

                    if (isDamNoiseReductionEnabledAdjustment.Position != isDamNoiseReductionEnabledAdjustment2.Position)
                    {
                        // Without a master side the left aid is the source. Example: master null,
                        // left on, right off, so the right aid is set on.
                        var side = masterSide ?? Side.Left;
                        bool position = ((side == Side.Left) ? isDamNoiseReductionEnabledAdjustment.Position : isDamNoiseReductionEnabledAdjustment2.Position);
                        if (side == Side.Left)
                        {
                            isDamNoiseReductionEnabledAdjustment2.SetPositionEvenIfDisabled(position);
                        }
                        else
                        {
                            isDamNoiseReductionEnabledAdjustment.SetPositionEvenIfDisabled(position);
                        }
                    }
                }
            }
        }

        private static IAdjustment<bool> FrequencyTranslationEnabledAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            // Null when the aid lacks the frequency-translation component.
            return aid.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled;
        }

        private static IAdjustment<bool> IsDamNoiseReductionEnabledAdjustment(int presetIndex, IVirtualHearingAid aid)
        {
            // Null when the aid lacks the environment-classification component, and the caller
            // then skips the preset.
            return aid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[presetIndex]
                .UseDamNoiseReduction;
        }
    }
}
