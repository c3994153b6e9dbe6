/*
 * Sets the MECo fast compressor gain whenever the environment adjustment changes position. Music
 * forces the gain to zero. Any other environment copies the gain of the Star Normal preset. When
 * that preset has no such adjustment, the gain instead takes the highest enabled position from the
 * affected adjustment's own position map. The Star Normal preset index is fetched from the
 * environments feature on every call, so it always reflects that feature's current answer.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Diagnostics.CodeAnalysis;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    [SuppressMessage("AdjustmentDependency","Rule13",Justification = "No Adjustment dependency.")]
    [SuppressMessage("AdjustmentDependency","Rule8",Justification = "No Adjustment dependency.")]
    public class FastCompressorGainDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IMecoFeature _mecoFeature;

        public FastCompressorGainDependsOnEnvironmentRule(IEnvironmentsFeature environmentsFeature, IMecoFeature mecoFeature)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _mecoFeature = mecoFeature.ThrowIfNull(nameof(mecoFeature));
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // This returns before the null checks, so during deserialization neither adjustment is
            // examined or changed.
            if(positionChangeInfo.IsDeserializing) return;

            var changing = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var affected = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Music is checked first, so it takes priority over the Star Normal lookup.
            if (changing.Position == EnvironmentName.Music)
            {
                affected.Position = 0;
                return;
            }

            // Indexes FeaturePresets with the Star Normal preset index. The FastCompressorGain
            // found there may be null, which the next branch handles.
            var starNormalFastCompressorGainAdjustment = _mecoFeature.FeaturePresets[_environmentsFeature.GetStarNormalPresetIndex()].FastCompressorGain;
            if (starNormalFastCompressorGainAdjustment == null)
            {
                // The *Star Normal* preset does not have a Fast Compressor Gain, fallback to basic defaults

                // Just set Fast Compressor Gain [MECo] to the highest enabled position, regardless of what it is.
                affected.Position = affected.PositionMap.FindMaxEnabledPosition();
                return;
            }

            // The *Star Normal* preset does have a Fast Compressor Gain
            affected.Position = starNormalFastCompressorGainAdjustment.Position;
        }
    }
}
