/*
 * Extends the volume control gain access with a table minimum index adjustment and an optional
 * reference test gain. When a reference test gain map is supplied, it is wrapped so that the
 * best-position search comes from the base, and it is linked to Gain in both directions. Once
 * linked, the reference test gain supplies the parameter value for each position and is the
 * adjustment whose value is written, so Gain is only a fallback when no such map is given.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class FixedRangeVolumeControlGainAccess : VolumeControlGainAccess
    {
        /// <summary>
        /// Passed to the base as its default gain.
        /// </summary>
        private const int DefaultGain = 10;

        public FixedRangeVolumeControlGainAccess(
            IPositionMap<int> volumeControlTableMinIndexPositionMap,
            IPositionMap<int> gainPositionMap,
            IPositionMap<int> referenceTestGainPositionMap,
            IReadOnlyList<ParameterIdentifier> gainParameterIdentifiers,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            Logger logger
            ) : base(gainPositionMap, adjustmentFactory, positionMapFactory, gainParameterIdentifiers, logger, DefaultGain)
        {
            // The table minimum index map is required, while the reference test gain map may be
            // null.
            volumeControlTableMinIndexPositionMap.ThrowIfNull(nameof(volumeControlTableMinIndexPositionMap));

            // The logger is checked for null here, before its category is bound, even though the
            // base has already received it.
            var categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(FixedRangeVolumeControlGainAccess));

            VolumeControlTableMinIndex = adjustmentFactory.CreateAdjustment(
                volumeControlTableMinIndexPositionMap,
                nameof(IVolumeControlFeature),
                nameof(VolumeControlTableMinIndex),
                categorizedLogger);
            
            if (referenceTestGainPositionMap != null)
            {
                // The wrapped map uses a find-best-position function built by the base from the
                // same map, so searches for the best position in this map use that function.
                var positionMapWithOverriddenFindBestGainPositionBehavior =
                    positionMapFactory.OverrideFindBestPositionBehavior(referenceTestGainPositionMap, CreateFindBestGainPositionFunc(referenceTestGainPositionMap));

                ReferenceTestGain = adjustmentFactory.CreateAdjustment(
                    positionMapWithOverriddenFindBestGainPositionBehavior,
                    nameof(IVolumeControlFeature),
                    nameof(ReferenceTestGain),
                    categorizedLogger
                );

                // These two rules link the adjustments in both directions, so moving either one
                // updates the other.
                ReferenceTestGain.DependsOn(Gain, new ReferenceTestGainDependsOnGainRule());

                Gain.DependsOn(ReferenceTestGain, new GainDependsOnReferenceTestGainRule());
            }
        }

        public IAdjustment<int> ReferenceTestGain { get; }
        
        public IAdjustment<int> VolumeControlTableMinIndex { get; }

        /// <summary>
        /// With a reference test gain, the value is the first parameter value of the item at that
        /// position in its map, cast to int, which drops any fractional part; without one, the base
        /// lookup is used.
        /// </summary>
        public override int GetGainParameterValueForPosition(int position)
        {
            if (ReferenceTestGain != null)
            {
                return (int)ReferenceTestGain.PositionMap[position].ParameterValues[0];
            }

            return base.GetGainParameterValueForPosition(position);
        }

        /// <summary>
        /// Chooses the adjustment whose value the base writes: the reference test gain when it
        /// exists, otherwise Gain.
        /// </summary>
        protected override IAdjustment<int> GetGainAdjustmentForParameterValue()
        {
            var adjustmentToWriteParameter = ReferenceTestGain;

            if (adjustmentToWriteParameter == null)
            {
                adjustmentToWriteParameter = Gain;
            }

            return adjustmentToWriteParameter;
        }
    }
}
