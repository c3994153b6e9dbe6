/*
 * Volume control feature that hands the base class its gain access, reserve gain map and table
 * identifiers but null for the eight collaborators between them and false for its flag, creates no
 * reserve gain and attenuation limit helper, and replaces step-size-aware reserve gain rounding
 * with a plain clamp to the reserve gain map's range. The reserve gain map is required; its null
 * check runs once the base constructor has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;

using PRINOZO.TeldeLia.Definition.ProductStructures;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class TruLinkOnlyVolumeControlFeature : VolumeControlFeatureBase
    {
        /// <summary>
        /// Supplies 12 as the base class's default reserve gain for the case where something is
        /// controlling volume.
        /// </summary>
        protected override int DefaultReserveGainWhenSomethingIsControllingVolume => 12;

        public TruLinkOnlyVolumeControlFeature(IReadOnlyList<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IVolumeControlGainAccess volumeControlGainAccess,
            IPositionMap<int> reserveGainPositionMap,
            IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
            ParameterIdentifier volumeControlTableParameterIdentifier,
            ParameterIdentifier volumeControlTableSetParameterIdentifier,
            Logger logger,
            IEnumerable<IVolumeControlFeaturePreset> volumeControlFeaturePresets,
            Func<IVolumeControlFeature, IGainStepsCalculator> getGainStepsCalculator,
            IHearingAidConfiguration hearingAidConfiguration)
            : base(maxLevelAccessPerPreset, adjustmentFactory, parameterValueProviderFactory, volumeControlGainAccess,
                reserveGainPositionMap, null, null, null, null, null, null, null, null, volumeControlTableParameterIdentifier,
                volumeControlTableSetParameterIdentifier, logger, false, volumeControlFeaturePresets, getGainStepsCalculator, hearingAidConfiguration)
        {
            reserveGainPositionMap.ThrowIfNull(nameof(reserveGainPositionMap));
        }

        protected override IReserveGainAndAttenuationLimitHelper CreateReserveGainAndAttenuationHelper()
        {
            return null;
        }

        protected override int GetClosestValidReserveGainForStepSize(int reserveGain, int? desiredStepSize)
        {
            int minimumReserveGain = ReserveGain.PositionMap.OrderedPositions.Min();
            int maximumReserveGain = ReserveGain.PositionMap.OrderedPositions.Max();

            // The step size argument is ignored and values are only clamped to the map's smallest
            // and largest positions: with positions 0 to 12, a request of 15 gives 12, -2 gives 0,
            // and 7 stays 7 even if 7 is not itself a position.
            if (reserveGain < minimumReserveGain)
            {
                return minimumReserveGain;
            }
            else if (reserveGain > maximumReserveGain)
            {
                return maximumReserveGain;
            }
            else
            {
                return reserveGain;
            }
        }
    }
}
