/*
 * Reacts to a boolean MPO boost switch by enabling or disabling the upper max-output positions of
 * every channel adjustment in every preset's collection, then moves each adjustment to its highest
 * enabled position. Boost counts as on only when the new switch value is true and dedicated music
 * is off for that preset. The preset index list and the outer boost-position list are matched to
 * the max-output collections by order, and each inner boost list is matched to that collection's
 * channel adjustments by order.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class MaxOutputDependsOnMpoBoostEnabledRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        private readonly IReadOnlyList<int> _presetIndexes;
        private readonly IMecoFeature _mecoFeature;
        private readonly IReadOnlyList<IAdjustmentCollection<int>> _maxOutputs;
        private readonly IReadOnlyList<IReadOnlyList<int>> _mpoBoostPositions;

        public MaxOutputDependsOnMpoBoostEnabledRule(IReadOnlyList<IAdjustmentCollection<int>> maxOutputs, 
            IReadOnlyList<IReadOnlyList<int>> mpoBoostPositions, IReadOnlyList<int> presetIndexes, 
            IMecoFeature mecoFeature)
        {
            _presetIndexes = presetIndexes.ThrowIfNull(nameof(presetIndexes));
            _mecoFeature = mecoFeature.ThrowIfNull(nameof(mecoFeature));
            _maxOutputs = maxOutputs.ThrowIfNull(nameof(maxOutputs));
            _mpoBoostPositions = mpoBoostPositions.ThrowIfNull(nameof(mpoBoostPositions));
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, 
            IAdjustment<bool> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var maxOutputsIndex = 0;
            foreach (var maxOutput in _maxOutputs)
            {
                var presetIndex = _presetIndexes[maxOutputsIndex];
                var mpoBoostEnabled = !_mecoFeature.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled() && positionChangeInfo.NewPosition;

                var channel = 0;
                foreach (var adjustment in maxOutput)
                {
                    var mpoBoostPosition = _mpoBoostPositions[maxOutputsIndex][channel];
                    // With boost off, the position is pulled down to the boost position before the
                    // positions above it are disabled.
                    if (!mpoBoostEnabled)
                    {
                        adjustment.Position = adjustment.Position.LimitByUpperBound(mpoBoostPosition);
                    }

                    // Skip counts ordered items, so with a boost position of 3 the first four
                    // items stay untouched and every later item is toggled.
                    foreach (var item in adjustment.PositionMap.ToOrderedEnumerable().Skip(mpoBoostPosition + 1).AsReadOnlyList())
                    {
                        item.Value.Enabled = mpoBoostEnabled;
                    }

                    // Afterwards the position moves to the highest enabled one, which lifts it to
                    // the top of the map when boost turns on.
                    adjustment.Position = adjustment.PositionMap.FindMaxEnabledPosition();
                    channel++;
                }

                maxOutputsIndex++;
            }
        }
    }
}
