using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.VirtualFitting.Features.Framework.ValueTranslators.ValueTranslatorWithFallbackExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class AdjustmentFactoryExtensions
    {
        public static IIndexedAdjustment<TPosition> CreateAdjustment<TPosition>(this IAdjustmentFactory adjustmentFactory,
            IPositionMap<TPosition> positionMap, string interfaceName, string adjustmentName, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            return adjustmentFactory.CreateAdjustment(positionMap, interfaceName, adjustmentName, null, logger);
        }

        public static IIndexedAdjustment<TPosition> CreatePositionTranslatingAdjustment<TPosition>(this IAdjustmentFactory adjustmentFactory, IAdjustment<TPosition> primaryAdjustment,
            IPositionMap<TPosition> positionMap, string interfaceName, string adjustmentName, int? presetIndex = null)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            positionMap.ThrowIfNull(nameof(positionMap));
            return adjustmentFactory.CreatePositionTranslatingAdjustment(primaryAdjustment, positionMap, PassThroughValueTranslator<TPosition>.Common, interfaceName, adjustmentName, presetIndex);
        }

        public static IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(
            this IAdjustmentFactory adjustmentFactory, ParameterIdentifier parameterIdentifier,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
            IEnumerable<IProductChannel> productChannels, int numberOfFirmwareChannels,
            IPositionMap<TPosition> positionMap, string interfaceName, string adjustmentCollectionName,
            int? presetIndex = null, bool snapToNearestQuantizedValues = false, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>
            where TParameterValue : IConvertible
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            productChannels.ThrowIfNull(nameof(productChannels));
            parameterToValueTranslator.ThrowIfNull(nameof(parameterToValueTranslator));
            valueToParameterTranslator.ThrowIfNull(nameof(valueToParameterTranslator));

            var productChannelArray = productChannels.AsReadOnlyList();
            var adjustmentPositionMaps = new OptionalReference<IDictionary<int, TParameterValue>>(null);
            var parameterValueTranslator = DowncastingValueTranslator<object, IReadOnlyList<TParameterValue>>.Common
                .FollowedBy(parameterToValueTranslator)
                .FollowedBy(new FirmwareToProductChannelsValueTranslator<TPosition, TParameterValue>(productChannelArray, positionMap, numberOfFirmwareChannels, adjustmentPositionMaps));
            var valueToParamTranslator = new ProductToFirmwareChannelsValueTranslator<TParameterValue>(productChannelArray, numberOfFirmwareChannels, adjustmentPositionMaps)
                .FollowedBy(valueToParameterTranslator);
            return adjustmentFactory.CreateAdjustmentCollection(parameterIdentifier, productChannelArray.Count, positionMap, parameterValueTranslator, valueToParamTranslator,
                interfaceName, adjustmentCollectionName, presetIndex, snapToNearestQuantizedValues, logger);
        }

        public static IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(
            this IAdjustmentFactory adjustmentFactory, ParameterIdentifier parameterIdentifier,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
            IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
            IEnumerable<IProductChannel> productChannels, int numberOfFirmwareChannels, IPositionMap<TPosition> positionMap,
            AnchoredAcousticProperty targetAcousticProperty, string interfaceName, string adjustmentCollectionName,
            Func<int, IPositionMap<TPosition>> adjustmentPositionMapOverrideFunc = null,
            int? presetIndex = null, bool snapToNearestQuantizedValues = false, ICategorizedLogger logger = null)
            where TPosition : IComparable<TPosition>
            where TParameterValue : IConvertible
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            productChannels.ThrowIfNull(nameof(productChannels));
            parameterToValueTranslator.ThrowIfNull(nameof(parameterToValueTranslator));
            valueToParameterTranslator.ThrowIfNull(nameof(valueToParameterTranslator));

            var productChannelArray = productChannels.AsReadOnlyList();
            var adjustmentPositionMaps = new OptionalReference<IDictionary<int, TParameterValue>>(null);
            var parameterValueTranslator = SafeDowncastingValueTranslator<object, IReadOnlyList<object>>.Common
                .WithFallback(
                    DowncastingValueTranslator<object, IReadOnlyList<TParameterValue>>.Common
                        .FollowedBy(new ListTranslatingValueTranslator<TParameterValue, object>(UpcastingValueTranslator<TParameterValue, object>.Common)))
                .FollowedBy(
                    new AcousticValuePairListValueTranslator<TParameterValue>(targetAcousticProperty)
                        .WithFallback(new ListTranslatingValueTranslator<object, TParameterValue>(DowncastingValueTranslator<object, TParameterValue>.Common)))
                .FollowedBy(parameterToValueTranslator)
                .FollowedBy(new FirmwareToProductChannelsValueTranslator<TPosition, TParameterValue>(productChannelArray, positionMap, numberOfFirmwareChannels, adjustmentPositionMaps));
            var valueToParamTranslator = new ProductToFirmwareChannelsValueTranslator<TParameterValue>(productChannelArray, numberOfFirmwareChannels, adjustmentPositionMaps)
                .FollowedBy(valueToParameterTranslator);

            if (adjustmentPositionMapOverrideFunc != null)
            {
                return adjustmentFactory.CreateAdjustmentCollection(parameterIdentifier, productChannelArray.Count, adjustmentPositionMapOverrideFunc, parameterValueTranslator, valueToParamTranslator,
                    interfaceName, adjustmentCollectionName, presetIndex, snapToNearestQuantizedValues, logger);
            }

            return adjustmentFactory.CreateAdjustmentCollection(parameterIdentifier, productChannelArray.Count, positionMap, parameterValueTranslator, valueToParamTranslator,
                interfaceName, adjustmentCollectionName, presetIndex, snapToNearestQuantizedValues, logger);
        }
    }
}
