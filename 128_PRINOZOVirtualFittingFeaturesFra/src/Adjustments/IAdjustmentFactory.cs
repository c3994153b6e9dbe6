/*
 * Declares how features get their adjustments. The simplest kind is a single adjustment over a
 * position map, backed either by parameter value providers the caller gives or by ones the factory
 * supplies. Other kinds are adjustments whose position is translated from a primary adjustment,
 * and collections of items over one parameter. Most members take an interface name, an adjustment
 * name, an optional preset index and an optional logger.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// Creates the adjustments of features, backed by parameter value providers.
    /// </summary>
    public interface IAdjustmentFactory
    {
        /// <summary>
        /// The deserialization notifier that the factory exposes for its adjustments.
        /// </summary>
        IDeserializationNotifier AdjustmentDeserializationNotifier { get; }

        /// <summary>
        /// Uses the given providers; the preset index and logger default to null.
        /// </summary>
        IIndexedAdjustment<TPosition> CreateAdjustment<TPosition>(IEnumerable<IParameterValueProvider> parameterValueProviders,
            IPositionMap<TPosition> positionMap, string interfaceName, string adjustmentName, int? presetIndex = null, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>;

        /// <summary>
        /// Takes no providers. CreateParameterValueProviderListFromPositionMap declares how a list
        /// of them is obtained from a position map.
        /// </summary>
        IIndexedAdjustment<TPosition> CreateAdjustment<TPosition>(IPositionMap<TPosition> positionMap, string interfaceName,
            string adjustmentName, int? presetIndex, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>;

        /// <summary>
        /// Same inputs as the provider-less overload, for adjustments over acoustic parameters.
        /// </summary>
        IIndexedAdjustment<TPosition> CreateAdjustmentWithAcousticParameters<TPosition>(IPositionMap<TPosition> positionMap,
            string interfaceName, string adjustmentName, int? presetIndex, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>;

        /// <summary>
        /// The new adjustment's position comes from the primary adjustment's position through the
        /// translator. No logger is taken.
        /// </summary>
        IIndexedAdjustment<TPosition> CreatePositionTranslatingAdjustment<TPrimaryPosition, TPosition>(IAdjustment<TPrimaryPosition> primaryAdjustment,
            IPositionMap<TPosition> positionMap, IValueTranslator<TPrimaryPosition, TPosition> positionTranslator,
            string interfaceName, string adjustmentName, int? presetIndex);

        /// <summary>
        /// All numberOfItems items share one position map. The two translators convert the
        /// parameter value to a list of item values and a list of item values to the list that is
        /// written.
        /// </summary>
        IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(ParameterIdentifier parameterIdentifier,
            int numberOfItems, IPositionMap<TPosition> positionMap,
            IValueTranslator<object, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
            string interfaceName, string adjustmentCollectionName, int? presetIndex, bool snapToNearestQuantizedValues = false,
            ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>
            where TParameterValue : IConvertible;

        /// <summary>
        /// The function receives an item index and returns that item's position map, so each item
        /// can have its own map.
        /// </summary>
        IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(ParameterIdentifier parameterIdentifier,
            int numberOfItems, Func<int, IPositionMap<TPosition>> createPositionMapFunc,
            IValueTranslator<object, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
            string interfaceName, string adjustmentCollectionName, int? presetIndex, bool snapToNearestQuantizedValues = false,
            ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>
            where TParameterValue : IConvertible;

        List<IParameterValueProvider> CreateParameterValueProviderListFromPositionMap<TPosition>(IPositionMap<TPosition> positionMap)
            where TPosition : IComparable<TPosition>;

        /// <summary>
        /// A new event batcher on every call.
        /// </summary>
        IAdjustmentEventBatcher CreateNewEventBatcher();
    }
}
