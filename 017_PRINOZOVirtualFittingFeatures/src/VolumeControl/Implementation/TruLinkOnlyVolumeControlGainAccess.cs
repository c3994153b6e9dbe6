/*
 * Wraps a gain position map in an indexed gain adjustment, logged under this class's category, and
 * turns gain positions into device parameter values by reading the first parameter value of the
 * position's map entry.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class TruLinkOnlyVolumeControlGainAccess : VolumeControlGainAccessBase, IVolumeControlGainAccess
    {
        public TruLinkOnlyVolumeControlGainAccess(
            IPositionMap<int> gainPositionMap,
            IAdjustmentFactory adjustmentFactory,
            Logger logger)
            : base(gainPositionMap.ThrowIfNull(nameof(gainPositionMap)).ParameterIdentifiers)
        {
            var logCategory = logger.BindCategory(nameof(TruLinkOnlyVolumeControlGainAccess));
            Gain = adjustmentFactory.CreateAdjustment(gainPositionMap, nameof(IVolumeControlFeature), nameof(Gain), logCategory);
        }

        public IIndexedAdjustment<int> Gain { get; }

        public int GetCurrentGainParameterValue()
        {
            return GetGainParameterValueForPosition(Gain.Position);
        }

        public int GetGainParameterValueForPosition(int position)
        {
            // Indexes the map by position, so the position must exist in the map.
            return (int)Gain.PositionMap[position].ParameterValues[0];
        }
    }
}
