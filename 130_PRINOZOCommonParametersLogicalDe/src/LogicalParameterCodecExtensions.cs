namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    /// <summary>Represents extensions to the <see cref="ILogicalParameterCodec"/>.</summary>
    public static class LogicalParameterCodecExtensions
    {
        /// <summary>
        /// Quantizes a value using an instance of <see cref="ILogicalParameterCodec" />.  An existing instance of <see cref="ILogicalParameterCodec" />in the current instrument should be used to create the extension instance.
        /// </summary>
        /// <param name="logicalParameterCodec">Specifies the <see cref="ILogicalParameterCodec"/> to use to encode/decode.</param>
        /// <param name="parameterValues">Specifies the input parameter name and value pair to quantize.</param>
        /// <param name="elementDefinitionStorage">Specifies the <see cref="IElementDefinitionStorage"/> for the element definitions corresponding to the parameters to fill.</param>
        /// <returns>Returns the quantized <see cref="DigitalInstrumentValues"/>.</returns>
        public static DigitalInstrumentValues QuantizeValues(this ILogicalParameterCodec logicalParameterCodec, DigitalInstrumentValues parameterValues, IElementDefinitionStorage elementDefinitionStorage)
        {
            // Each value is encoded and then decoded so the result holds only what the firmware
            // can store. Example: an integer clamped or truncated to its bit width comes back as
            // the stored value.
            var quantizedValues = new DigitalInstrumentValues();

            foreach (var parameterValue in parameterValues)
            {
                // An unknown parameter throws ArgumentOutOfRangeException from GetDefinitionFor
                // and stops the whole quantization.
                var definition = elementDefinitionStorage.GetDefinitionFor(parameterValue.Key);

                object finalValue;

                if (definition is IMultiElementDefinition multiElementDefinition)
                {
                    var rawData = elementDefinitionStorage.ExpandParameterValueToElementValues(parameterValue);
                    var converted = new Dictionary<IElementDefinition, object>();

                    foreach (var item in rawData)
                    {
                        converted.Add(elementDefinitionStorage.GetDefinitionFor(item.Key), item.Value);
                    }

                    var encoded = logicalParameterCodec.EncodeParameters(converted);
                    var decoded = logicalParameterCodec.DecodeParameters(encoded.Item1, converted.Keys);
                    // Decoded values are rebuilt in the order of the decoded result, which has to
                    // match the element order the multi-element definition expects.
                    finalValue = multiElementDefinition.DecodeElementValues(decoded.Values.Select(info => info.DecodedValue));
                }
                else
                {
                    var converted = new Dictionary<IElementDefinition, object>() { { definition, parameterValue.Value } };
                    var encoded = logicalParameterCodec.EncodeParameters(converted);
                    var decoded = logicalParameterCodec.DecodeParameters(encoded.Item1, converted.Keys);
                    // A scalar encodes a single definition, so the decoded result holds exactly
                    // one entry.
                    var firstInfo = decoded.Values.First().DecodedValue;
                    finalValue = definition.CastAsObject(firstInfo);
                }

                quantizedValues[parameterValue.Key] = finalValue;
            }

            return quantizedValues;
        }

        /// <summary>
        /// Decodes the values of the given elements, which stand in <paramref name="data"/> in the order given, by element key.
        /// </summary>
        /// <param name="logicalParameterCodec">Specifies the <see cref="ILogicalParameterCodec"/> to decode with.</param>
        /// <param name="data">Specifies the encoded element values.</param>
        /// <param name="elementKeys">Specifies the keys of the encoded elements, in the order of their values.</param>
        /// <param name="elementDefinitionStorage">Specifies the <see cref="IElementDefinitionStorage"/> holding the definitions of the elements.</param>
        /// <returns>Returns the decoded value of each element.</returns>
        public static IDictionary<ElementKey, object> DecodeElementValues(this ILogicalParameterCodec logicalParameterCodec, byte[] data, IEnumerable<ElementKey> elementKeys, IElementDefinitionStorage elementDefinitionStorage)
        {
            var keys = elementKeys.ToList();
            var definitions = keys.Select(key => elementDefinitionStorage.GetDefinitionFor(key)).ToList();
            var decoded = logicalParameterCodec.DecodeParameters(data, definitions);
            var values = new Dictionary<ElementKey, object>(keys.Count);

            for (var i = 0; i < keys.Count; i++)
            {
                values[keys[i]] = decoded[definitions[i]].DecodedValue;
            }

            return values;
        }
    }
}
