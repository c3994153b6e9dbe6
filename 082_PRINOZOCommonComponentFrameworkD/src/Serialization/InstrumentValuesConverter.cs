/*
 * Turns a dictionary of parameter values into entities that hold the value as a string plus a type
 * key, and turns such entities back into values. Both directions use one process-wide list of
 * serializers, built lazily on first use. Values are matched by runtime type when writing and by
 * the stored key when reading, and in each case the first match wins. The list holds the element
 * serializers followed by one collection serializer built over those same elements. Read errors
 * are wrapped with the parameter name, the type key and the raw text.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    public class InstrumentValuesConverter : IInstrumentValuesConverter
    {
        /// <summary>
        /// These keys are written into stored entities, so changing one makes values saved under
        /// the old key unreadable.
        /// </summary>
        private const string Int32TypeKey = "int";
        private const string UInt32TypeKey = "uint";
        private const string UInt64TypeKey = "ulong";
        private const string BoolTypeKey = "bool";
        private const string DoubleTypeKey = "double";
        private const string ByteTypeKey = "byte";
        private const string StringTypeKey = "string";
        private static InstrumentValuesConverter _common;
        private static IEnumerable<IParameterValueSerializer> _parameterValueSerializers;

        /// <summary>
        /// The shared instance is created on first access through ThreadSafe.LazyInit.
        /// </summary>
        public static IInstrumentValuesConverter Common => ThreadSafe.LazyInit(ref _common);

        private static IEnumerable<IParameterValueSerializer> ParameterValueSerializers
            => ThreadSafe.LazyInit(ref _parameterValueSerializers, () =>
            {
                // Order matters because lookups take the first serializer whose SupportsType or
                // SupportsTypeKey matches. The element serializers are asked before the collection
                // serializer, which accepts any IEnumerable.
                var elementSerializers = new IParameterValueElementSerializer[]
                {
                    new ConvertibleParameterValueSerializer<int>(Int32TypeKey),
                    new ConvertibleParameterValueSerializer<uint>(UInt32TypeKey),
                    new ConvertibleParameterValueSerializer<ulong>(UInt64TypeKey),
                    new ConvertibleParameterValueSerializer<bool>(BoolTypeKey),
                    new ConvertibleParameterValueSerializer<double>(DoubleTypeKey),
                    new ConvertibleParameterValueSerializer<byte>(ByteTypeKey),
                    new ConvertibleParameterValueSerializer<string>(StringTypeKey),
                    new DateTimeOffsetParameterValueSerializer(),
                    new ToneParameterValueSerializer(),
                    new MultiToneParameterValueSerializer(),
                    new EndiannessAwareByteArraySerializer()
                };

                // Add a new sinlge serializer to the above list.
                return elementSerializers.Concat<IParameterValueSerializer>(new IParameterValueSerializer[] { new EnumerableParameterValueSerializer(elementSerializers) }).ToArray();
            });

        /// <summary>
        /// Each dictionary pair becomes one entity, whose Type is the key the chosen serializer
        /// reports. The parameter's ToString is used only in error messages.
        /// </summary>
        public List<ParameterValueEntity> ConvertInstrumentValuesToParameterValueEntities(IDictionary<ParameterIdentifier, object> sourceInstrumentValues)
        {
            var entities = new List<ParameterValueEntity>(sourceInstrumentValues.Count);
            foreach (var keyValue in sourceInstrumentValues)
            {
                var valueAsString = SerializeParameterValue(keyValue.Value, out var typeKey, keyValue.Key.ToString());
                entities.Add(new ParameterValueEntity()
                {
                    Parameter = keyValue.Key,
                    Value = valueAsString,
                    Type = typeKey
                });
            }

            return entities;
        }

        public void ConvertParameterValueEntitiesToInstrumentValues(IEnumerable<ParameterValueEntity> sourceEntities, IDictionary<ParameterIdentifier, object> targetInstrumentValues)
        {
            foreach (var entity in sourceEntities)
            {
                var value = DeserializeParameterValue(entity.Value, entity.Type, entity.Parameter.ToString());
                // For a standard Dictionary, Add throws on a key that is already present. A
                // repeated parameter or a pre-filled target therefore stops the loop, and the
                // values added before it stay in the target.
                targetInstrumentValues.Add(entity.Parameter, value);
            }
        }

        private static object DeserializeParameterValue(string valueAsString, string typeKey, string parameterName)
        {
            // The lookup sits outside the try, so an unknown type key surfaces as the lookup's
            // ArgumentException and not as InvalidDataException.
            var valueSerializer = GetParameterValueSerializer(typeKey, parameterName);

            try
            {
                return valueSerializer.Deserialize(valueAsString, typeKey);
            }
            catch (Exception e)
            {
                // Any failure in the deserializer is wrapped here, with the original exception
                // kept as InnerException.
                throw new InvalidDataException(
                    $@"Error deserializing parameter ""{parameterName}"" of type ""{typeKey}"" from serialized value: {valueAsString}",
                    e);
            }
        }

        private static string SerializeParameterValue(object value, out string typeKey, string parameterName)
        {
            // A null value throws at GetType before any lookup happens.
            return GetParameterValueSerializer(value.GetType(), parameterName).Serialize(value, out typeKey);
        }

        private static IParameterValueSerializer GetParameterValueSerializer(string typeKey, string parameterName)
        {
            // The collection serializer comes last, so any "list:" key reaches it only because no
            // element serializer claimed the key first.
            var serializer = ParameterValueSerializers.FirstOrDefault(s => s.SupportsTypeKey(typeKey));
            if (serializer == null)
            {
                throw new ArgumentException(
                    $"Deserializing values of type {typeKey} is not supported. Parameter name: {parameterName}.",
                    nameof(typeKey));
            }

            return serializer;
        }

        private static IParameterValueSerializer GetParameterValueSerializer(Type type, string parameterName)
        {
            // An enum is looked up by its underlying type, so an enum based on int is stored with
            // the "int" key and is read back as an int, not as the enum.
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);

            var serializer = ParameterValueSerializers.FirstOrDefault(s => s.SupportsType(type));
            if (serializer == null)
            {
                throw new ArgumentException(
                    $"Serializing values of type {type.Name} is not supported. Parameter name: {parameterName}.",
                    nameof(type));
            }

            return serializer;
        }
    }
}
