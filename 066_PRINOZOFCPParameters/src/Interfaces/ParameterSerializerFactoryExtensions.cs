/*
 * Moves objects of type T to and from a digital parameter access using the serializer that
 * ParameterSerializerFactory supplies for T. Deserializing builds a new T, collects the parameters
 * the serializer associates with it, reads them in one batch and fills the object. Serializing
 * takes the serializer's parameter values for the object and writes them in one call.
 */
namespace PRINOZO.FCP.Parameters.Interfaces
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Serialization.Parameters;

    public static class ParameterSerializerFactoryExtensions
    {
        public static async Task<T> DeserializeFromParameterAccessAsync<T>(this ParameterSerializerFactory serializerFactory, IDigitalParameterAccess digitalParameterAccess)
            where T : new()
        {
            var obj = new T();

            IParameterSerializer<T> serializer = serializerFactory.ParameterSerializerFor<T>();
            var requiredParameters = serializer.RequiredParameterAssociations(obj);
            // Optional parameters are kept only when their name is among the access's available
            // simple parameter names, so absent ones are never requested; the filter runs lazily
            // when the read enumerates it.
            var optionalParameters = serializer.OptionalParameterAssociations(obj).Where(pi => digitalParameterAccess.AvailableSimpleParameterNames.Contains((ParameterIdentifier)pi.Name));
            var read = requiredParameters.Concat(optionalParameters);

            DigitalInstrumentValues digitalInstrumentValues = await digitalParameterAccess.ReadValuesAsync(read, true, true).ConfigureAwait(false);
            serializer.DeserializeParametersInto(digitalInstrumentValues, obj);

            return obj;
        }

        public static void SerializeIntoParameterAccess<T>(this ParameterSerializerFactory serializerFactory, IDigitalParameterAccess digitalParameterAccess, T obj)
        {
            var parameterValues = serializerFactory.ParameterSerializerFor<T>().GetParameterValues(obj);
            // Values are mirrored to both targets where available, and the whole object is written
            // in a single call.
            digitalParameterAccess.WriteValues(new DigitalInstrumentValues(parameterValues), MirroredParameterOption.MirrorToBothWhenAvailable, true);
        }
    }
}
