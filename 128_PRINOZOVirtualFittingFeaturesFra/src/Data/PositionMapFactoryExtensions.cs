using System;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// Convenience extensions for creating position maps in feature implementations.
    /// </summary>
    public static class PositionMapFactoryExtensions
    {
        /// <summary>
        /// Create a position map with an identifier that is a string enumeration based on the Adjustment information.
        /// Throws an error if the position map data doesn't exist for <paramref name="adjustmentKey"/>.
        /// </summary>
        /// <typeparam name="TPosition">A string enumeration class for position.</typeparam>
        /// <param name="positionMapFactory">The factory that is used to construct instances of <see cref="IPositionMap{TPosition}"/> types.</param>
        /// <param name="featureData">The <see cref="FeatureData"/> from which to construct the position map.</param>
        /// <param name="adjustmentKey">The adjustment key into FeatureData's dictionary.</param>
        /// <param name="presetConfiguration">The preset configuration information that has parameter storage and session information.</param>
        /// <param name="presetIndex">The index of the current preset, or null if this Adjustment is a "Global" Adjustment</param>
        /// <returns>An instantiated position map.</returns>
        /// <exception cref="InvalidDataException">Thrown if the position map cannot be created from FeatureData.</exception>
        public static IPositionMap<TPosition> CreateStringBasedPositionMap<TPosition>(
            this IPositionMapFactory positionMapFactory,
            FeatureData featureData,
            string adjustmentKey,
            IPresetConfiguration presetConfiguration,
            int? presetIndex = null)
            where TPosition : StringEnumerationBase, new()
        {
            // Both arguments are checked before the lookup, so a null argument never reaches
            // ExtractPositionMapData.
            positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            featureData.ThrowIfNull(nameof(featureData));
            // With true, a missing adjustment key throws ArgumentException before the try block,
            // so it is not wrapped in InvalidDataException. A key that is present but has null
            // PositionMapData still reaches the factory.
            var positionMapData = ExtractPositionMapData(featureData, adjustmentKey, true);
            try
            {
                return positionMapFactory.CreateStringBasedPositionMap<TPosition>(positionMapData!, presetConfiguration, presetIndex);
            }
            catch (Exception exception)
            {
                // Any factory failure is rethrown with the adjustment key in the message, and the
                // original exception is kept as the inner exception.
                throw new InvalidDataException($"Error when creating the PositionMap for the {adjustmentKey} Adjustment:  {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Create a position map with an identifier that can be parsed by <see cref="IConvertible"/> based on the Adjustment information.
        /// Throws an error if the position map data doesn't exist for <paramref name="adjustmentKey"/>.
        /// </summary>
        /// <typeparam name="TPosition">An <see cref="IConvertible"/> primitive.</typeparam>
        /// <param name="positionMapFactory">The factory that is used to construct instances of <see cref="IPositionMap{TPosition}"/> types.</param>
        /// <param name="featureData">The <see cref="FeatureData"/> from which to construct the position map.</param>
        /// <param name="adjustmentKey">The adjustment key into FeatureData's dictionary.</param>
        /// <param name="presetConfiguration">The preset configuration information that has parameter storage and session information.</param>
        /// <param name="presetIndex">The index of the current preset, or null if this Adjustment is a "Global" Adjustment</param>
        /// <returns>An instantiated position map.</returns>
        /// <exception cref="InvalidDataException">Thrown if the position map cannot be created from FeatureData.</exception>
        public static IPositionMap<TPosition> CreateNonStringBasedPositionMap<TPosition>(
            this IPositionMapFactory positionMapFactory,
            FeatureData featureData,
            string adjustmentKey,
            IPresetConfiguration presetConfiguration,
            int? presetIndex = null)
                where TPosition : IConvertible
        {
            positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            featureData.ThrowIfNull(nameof(featureData));
            // A missing key throws ArgumentException here, outside the try, just as in the
            // string-based variant.
            var positionMapData = ExtractPositionMapData(featureData, adjustmentKey, true);
            try
            {
                return positionMapFactory.CreateNonStringBasedPositionMap<TPosition>(positionMapData!, presetConfiguration, presetIndex);
            }
            catch (Exception exception)
            {
                throw new InvalidDataException($"Error when creating the PositionMap for the {adjustmentKey} Adjustment:  {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Create a position map with an identifier that can be parsed by <see cref="IConvertible"/> based on the Adjustment information.
        /// Returns null if the position map data doesn't exist for <paramref name="adjustmentKey"/>.
        /// </summary>
        /// <typeparam name="T">An <see cref="IConvertible"/> primitive.</typeparam>
        /// <param name="positionMapFactory">The factory that is used to construct instances of <see cref="IPositionMap{TPosition}"/> types.</param>
        /// <param name="featureData">The <see cref="FeatureData"/> from which to construct the position map.</param>
        /// <param name="adjustmentKey">The adjustment key into FeatureData's dictionary.</param>
        /// <param name="presetConfiguration">The preset configuration information that has parameter storage and session information.</param>
        /// <param name="presetIndex">The index of the current preset, or null if this Adjustment is a "Global" Adjustment</param>
        /// <returns>An instantiated position map, or null if the position map doesn't exist or isn't supported in FeatureData.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="featureData"/> is null.</exception>
        public static IPositionMap<T>? CreateNonStringBasedPositionMapIfExists<T>(
            this IPositionMapFactory positionMapFactory,
            FeatureData featureData,
            string adjustmentKey,
            IPresetConfiguration presetConfiguration,
            int? presetIndex = null)
            where T : IConvertible
        {
            featureData.ThrowIfNull(nameof(featureData));

            // With false, a missing key or a null PositionMapData yields null instead of throwing.
            // Unlike the throwing variants, the factory is not checked for null, and factory
            // exceptions are not wrapped.
            var positionMapData = ExtractPositionMapData(featureData, adjustmentKey, false);

            if (positionMapData != null)
            {
                return positionMapFactory.CreateNonStringBasedPositionMap<T>(positionMapData, presetConfiguration, presetIndex);
            }

            return null;
        }

        /// <summary>
        /// Create a position map with an identifier that is a string enumeration based on the Adjustment information.
        /// Returns null if the position map data doesn't exist for <paramref name="adjustmentKey"/>.
        /// </summary>
        /// <typeparam name="T">A string enumeration class for position.</typeparam>
        /// <param name="positionMapFactory">The factory that is used to construct instances of <see cref="IPositionMap{TPosition}"/> types.</param>
        /// <param name="featureData">The <see cref="FeatureData"/> from which to construct the position map.</param>
        /// <param name="adjustmentKey">The adjustment key into FeatureData's dictionary.</param>
        /// <param name="presetConfiguration">The preset configuration information that has parameter storage and session information.</param>
        /// <param name="presetIndex">The index of the current preset, or null if this Adjustment is a "Global" Adjustment</param>
        /// <returns>An instantiated position map, or null if the position map doesn't exist or isn't supported in FeatureData.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="featureData"/> is null.</exception>
        public static IPositionMap<T>? CreateStringBasedPositionMapIfExists<T>(
            this IPositionMapFactory positionMapFactory,
            FeatureData featureData,
            string adjustmentKey,
            IPresetConfiguration presetConfiguration,
            int? presetIndex = null)
            where T : StringEnumerationBase, new()
        {
            featureData.ThrowIfNull(nameof(featureData));

            var positionMapData = ExtractPositionMapData(featureData, adjustmentKey, false);

            if (positionMapData != null)
            {
                return positionMapFactory.CreateStringBasedPositionMap<T>(positionMapData, presetConfiguration, presetIndex);
            }

            return null;
        }

        private static PositionMapData? ExtractPositionMapData(FeatureData featureData, string adjustmentKey, bool shouldThrowWhenAdjustmentNotFound)
        {
            // This dereferences AdjustmentDataDictionary directly, so FeatureData with a null
            // dictionary fails here whichever flag is passed. A null adjustmentKey also makes
            // TryGetValue throw.
            bool hasPositionMapData = featureData.AdjustmentDataDictionary.TryGetValue(adjustmentKey, out var adjustmentData);

            if (!hasPositionMapData)
            {
                if (shouldThrowWhenAdjustmentNotFound)
                {
                    throw new ArgumentException($"The Adjustment key {adjustmentKey} could not be found in the {nameof(FeatureData)}. " +
                                                "This usually means that the data provider (e.g., Melverex) and DORMEREX code are out of sync with each other.", nameof(featureData));
                }
            }

            // When the key is absent and throwing is off, adjustmentData is null, so this returns
            // null.
            return adjustmentData?.PositionMapData;
        }

        /// <summary>
        /// Make an integer position map from the only supported positions in PositionMapData.
        /// This is used to filter out unsupported trials from views so the trials round robin without any gaps or leftovers.
        /// </summary>
        /// <param name="positionMapFactory">The factory that is used to construct instances of <see cref="IPositionMap{TPosition}"/> types.</param>
        /// <param name="featureData">The <see cref="FeatureData"/> from which to construct the position map.</param>
        /// <param name="adjustmentKey">The adjustment key into FeatureData's dictionary.</param>
        /// <param name="presetConfiguration">The preset configuration information that has parameter storage and session information.</param>
        /// <param name="presetIndex">The index of the current preset, or null if this Adjustment is a "Global" Adjustment</param>
        public static IPositionMap<int> MakeIntegerPositionMapFromSupportedPositionsIfExists(
            this IPositionMapFactory positionMapFactory,
            FeatureData featureData,
            string adjustmentKey,
            IPresetConfiguration presetConfiguration,
            int presetIndex)
        {
            featureData.ThrowIfNull(nameof(featureData));

            var positionMapData = ExtractPositionMapData(featureData, adjustmentKey, false);

            // The return type is non-nullable, but this still returns null when the data is
            // missing, so callers must check for it.
            if (positionMapData == null)
            {
                return null;
            }

            // Positions without a label key count as unsupported. Only the number of them is used,
            // not where they appear in the list.
            var count = positionMapData.Values.Count(p => string.IsNullOrEmpty(p.LabelStringKey));

            // Mobile presets always keep the full map. Filtering happens only when at least one
            // position is unlabeled and the preset is not mobile.
            if (count > 0 && !presetConfiguration.MobilePresets.Contains(presetIndex))
            {
                // This assumes unlabeled positions are all at the end of the list. For example,
                // with 5 values of which 2 are unlabeled, the first 3 are kept. An unlabeled
                // position in the middle would be kept while a labeled one at the end would be
                // dropped.
                var supportedPositionMapCount = positionMapData.Values.Count - count;

                // A new PositionMapData is built so the caller's data is left unchanged. The
                // ParameterDefinitions list is shared by reference, not copied.
                var positionMapDataWithOnlySupportedPositions = new PositionMapData
                {
                    Values = positionMapData.Values.Take(supportedPositionMapCount).ToList(),
                    ParameterDefinitions = positionMapData.ParameterDefinitions
                };

                return positionMapFactory.CreateNonStringBasedPositionMap<int>(
                    positionMapDataWithOnlySupportedPositions,
                    presetConfiguration,
                    presetIndex);
            }

            return positionMapFactory.CreateNonStringBasedPositionMap<int>(positionMapData, presetConfiguration, presetIndex);
        }
    }
}
