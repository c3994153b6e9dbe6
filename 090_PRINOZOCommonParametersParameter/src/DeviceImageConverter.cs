/*
 * Turns digital instrument values into a device image. The custom translations first serialize the
 * values into simple parameters, and the reader delegate supplies any extra parameter values the
 * translation asks for. Each resulting parameter is then looked up in the parameter map. For every
 * key of its mirrored pair that is not a memory block, the definition storage encodes the value
 * into segments. Those segments are added to an ObjectFile, under the memory bank named by the
 * key, which is built from the injected memory bank properties.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public class DeviceImageConverter : IDeviceImageConverter
    {
        public DeviceImageConverter(IParameterMap parameterMap, IInstrumentValueTranslator customTranslations, IParameterDefinitionStorage definitionStorage,
                                    IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties,
                                    Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> additionalParameterReader)
        {
            _parameterMap = parameterMap.ThrowIfNull(nameof(parameterMap));
            _definitionStorage = definitionStorage.ThrowIfNull(nameof(definitionStorage));
            _customTranslations = customTranslations.ThrowIfNull(nameof(customTranslations));
            _memoryBankProperties = memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));
            _additionalParameterReader = additionalParameterReader.ThrowIfNull(nameof(additionalParameterReader));
        }

        public IDeviceImage ConvertToDeviceImage(DigitalInstrumentValues instrumentValues)
        {
            // The serialized result is cast to InstrumentValues, so any other return type throws
            // InvalidCastException. The lambda only forwards the requested identifiers to the
            // reader delegate.
            var values = (InstrumentValues)_customTranslations.SerializeCustomParameters(instrumentValues, arg => _additionalParameterReader(arg));
            var image = new ObjectFile(_memoryBankProperties);

            foreach(var value in values)
            {
                // The identifier indexer throws ArgumentException for a serialized parameter with
                // no mapping. The same value is written once for each key of the pair, so every
                // mirrored location receives it.
                foreach(var key in _parameterMap[value.Key])
                {
                    // Memory-block keys get no encoded segments.
                    if(key.IsMemoryBlock) continue;

                    // The bank is resolved from the key's MemoryBank name, so segments of one
                    // parameter can land in different banks.
                    var memoryBank = MemoryIdentifier.ByName(key.MemoryBank);
                    var pair = new KeyValuePair<ParameterKey, object>(key, value.Value);
                    var segments = _definitionStorage.EncodeParameter(pair);

                    foreach(var segment in segments) image.Add(memoryBank, segment);
                }
            }

            return image;
        }

        private readonly IParameterMap _parameterMap;
        private readonly IParameterDefinitionStorage _definitionStorage;
        private readonly IInstrumentValueTranslator _customTranslations;
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;
        private readonly Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> _additionalParameterReader;        
    }
}
