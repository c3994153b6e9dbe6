using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    /// <summary>
    /// Base class to wrap a set of gain parameter identifiers that control the volume control gain.
    /// </summary>
    public abstract class VolumeControlGainAccessBase
    {
        /// <summary>
        /// Gets the parameter identifiers associated with this gain access instance.
        /// </summary>
        public IEnumerable<ParameterIdentifier> GainParameterIdentifiers { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeControlGainAccessBase"/> class.
        /// </summary>
        protected VolumeControlGainAccessBase(IReadOnlyList<ParameterIdentifier> gainParameterIdentifiers)
        {
            GainParameterIdentifiers = gainParameterIdentifiers.ThrowIfNull(nameof(gainParameterIdentifiers));
        }
    }

    /// <summary>
    /// Implementation of the gain.  Can manipulate digital rotary or gain depending on the parameters created
    /// by the timing algorithm.
    /// </summary>
    public class VolumeControlGainAccess : VolumeControlGainAccessBase, IVolumeControlGainAccess
    {
        /// <summary>
        /// Gets the gain.
        /// </summary>
        public IIndexedAdjustment<int> Gain { get; }

        /// <summary>
        /// Gets the user set gain parameter value.
        /// </summary>
        public int GetCurrentGainParameterValue()
        {
            // The stored value is always read through the position map rather than from a cached
            // parameter, so an override of GetGainAdjustmentForParameterValue changes both methods
            // together.
            return GetGainParameterValueForPosition(GetGainAdjustmentForParameterValue().Position);
        }

        /// <summary>
        /// Gets the adjustment that the parameter value should be retrieved from
        /// </summary>
        protected virtual IAdjustment<int> GetGainAdjustmentForParameterValue()
        {
            return Gain;
        }

        /// <summary>
        /// Gets the gain parameter value that would be returned if the preset's gain position was at the given position.
        /// </summary>
        public virtual int GetGainParameterValueForPosition(int position)
        {
            // Only the first parameter value is used, and it is cast to int. A map whose values
            // are not ints throws InvalidCastException here.
            var gainAsInt = (int)GetGainAdjustmentForParameterValue().PositionMap[position].ParameterValues[0];
            return gainAsInt;
        }

        /// <summary>
        /// Creates the function to find the best gain position, which may alter the parameter value to use.
        /// </summary>
        /// <param name="gainPositionMap">The gain position map</param>
        protected Func<IPositionMap<int>, IEnumerable<object>, int> CreateFindBestGainPositionFunc(
            IPositionMap<int> gainPositionMap)
        {
            // This replaces the map's own best-position search. It clamps the first value to the
            // map's range, then nudges values that are not in the map away from the default so the
            // search lands on the side the user moved toward.
            int GainPositionFinder(IPositionMap<int> positionMap, IEnumerable<object> parameterValues)
            {
                // The input is copied into a list because element 0 may be rewritten below. The
                // other elements are kept unchanged.
                var parameterValuesAsList = parameterValues.ThrowIfNull(nameof(parameterValues)).ToList();
                var parameterValuesAsInts = parameterValuesAsList.OfType<int>().ToArray();
                // OfType silently drops non-ints, so a length mismatch means at least one value
                // was not an int.
                if (parameterValuesAsInts.Length != parameterValuesAsList.Count)
                {
                    throw new ArgumentException("Parameter values must all be integers", nameof(parameterValues));
                }

                if (parameterValuesAsInts.Length < 1)
                {
                    throw new ArgumentException(
                        "Parameter values must contain at least one parameter",
                        nameof(parameterValues));
                }

                var gainParameterValue = parameterValuesAsInts[0];

                // the value we're interested in operating on is always the first one
                var minAllowedGainPosition = gainPositionMap.OrderedPositions.First();
                // OrderedPositions is assumed to be sorted and non-empty. First and Last throw on
                // an empty map.
                var maxAllowedGainPosition = gainPositionMap.OrderedPositions.Last();

                var minAllowedGainParameterValue =
                    gainPositionMap[minAllowedGainPosition].ParameterValues.OfType<int>().First();
                var maxAllowedGainParameterValue =
                    gainPositionMap[maxAllowedGainPosition].ParameterValues.OfType<int>().First();
                // This throws if _defaultGainPosition is not a position in the map. The default of
                // 30 must exist in every map passed in.
                var defaultGainParameterValue = gainPositionMap[_defaultGainPosition].ParameterValues.OfType<int>().First();

                // low-limit the gain
                if (gainParameterValue < minAllowedGainParameterValue)
                {
                    // Example: with the map spanning values -20 to 10, an input of -25 becomes -20
                    // and an input of 14 becomes 10.
                    parameterValuesAsList[0] = minAllowedGainParameterValue;
                }
                else if (gainParameterValue > maxAllowedGainParameterValue)
                {
                    // high-limit the gain
                    parameterValuesAsList[0] = maxAllowedGainParameterValue;
                }

                var foundGainParameterValue = gainPositionMap
                    .OrderedPositionItems
                    .Any(x => x.ParameterValues.AsEnumerable().SequenceEqual(parameterValuesAsList));

                // If the value doesn't exactly match a position in the map then we need to offset the parameter the user just set from the default
                // so that we can see within the position map what they actually set.
                if (!foundGainParameterValue)
                {
                    // gainParameterValue still holds the unclamped input, so a clamped value that
                    // misses the map is nudged from the original. Values equal to the default are
                    // left unchanged.
                    if (gainParameterValue > defaultGainParameterValue)
                    {
                        // make it higher so that we can match it to a higher position on the map
                        parameterValuesAsList[0] = gainParameterValue + 1;
                    }
                    else if (gainParameterValue < defaultGainParameterValue)
                    {
                        // make it lower so that we can match it to a lower position on the map
                        parameterValuesAsList[0] = gainParameterValue - 1;
                    }
                }

                // If the feature is in test mode then we need to get the exact position from the map so that tests can check the gain based on exact positions.
                if (_fittingConfigurationFeature?.IsInTestMode() == true)
                {
                    // In test mode the first value is repeated for every parameter, so a map with
                    // several identifiers matches the position where all of them equal that value.
                    return
                        gainPositionMap.FindBestPositionForValues(
                            Enumerable.Repeat(parameterValuesAsList.First(), parameterValues.Count()).ToList());
                }
                else
                {
                    return
                        gainPositionMap.FindBestPositionForValues(parameterValuesAsList);
                }
            }

            // The local function captures gainPositionMap and the instance fields, so it reads
            // test mode at call time, not at creation time.
            return GainPositionFinder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeControlGainAccess"/> class.
        /// </summary>
        public VolumeControlGainAccess(
            IPositionMap<int> gainPositionMap,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IReadOnlyList<ParameterIdentifier> gainParameterIdentifiers,
            Logger logger,
            int defaultGainPosition = 30)
            : base(gainParameterIdentifiers)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            // _defaultGainPosition is set before the finder is created below, because the finder
            // reads it on every call.
            _defaultGainPosition = defaultGainPosition.ThrowIfNegative(nameof(defaultGainPosition));

            var categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(VolumeControlGainAccess));

            // A map with no parameter identifiers keeps its own search, since the override assumes
            // at least one value per position.
            var gainPositionMapToApply = gainPositionMap.ThrowIfNull(nameof(gainPositionMap)).ParameterIdentifiers.Any()
                ? positionMapFactory.OverrideFindBestPositionBehavior(gainPositionMap, CreateFindBestGainPositionFunc(gainPositionMap))
                : gainPositionMap;


            // No preset index is passed, so this is the single gain shared across all programs.
            Gain = adjustmentFactory.CreateAdjustment<int>(
                gainPositionMapToApply,
                nameof(IVolumeControlFeature),
                nameof(Gain),
                categorizedLogger);
        }

        #region Private members

        /// <summary>
        /// The zero-based position where the default gain for this aid resides.
        /// </summary>
        private readonly int _defaultGainPosition;

        /// <summary>
        /// Picks up on test mode (for the purpose of exact position selection during testing)
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        #endregion
    }
}
