/*
 * Adapts a generic CompiledParameterSerializer to a type known only at run time, so callers need
 * not name the type parameter. The constructor builds the closed generic instance by reflection,
 * and each member forwards to it through dynamic dispatch. The two public methods that move values
 * run Check.Type first and then call internal unchecked variants.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;

namespace PRINOZO.Common.Serialization.Parameters.Compiled
{
    /// <remarks>
    /// Methods in the class should aim to call the equivalent typed versions 
    /// to ensure that the object maps to the expected type. 
    /// </remarks>
    public class CompiledDynamicParameterSerializer : IDynamicParameterSerializer
    {
        /// <summary>
        /// Held as dynamic so that calls bind at run time to the closed generic type's methods.
        /// </summary>
        private dynamic _serializer;
        private readonly Type _serializationType;

        public CompiledDynamicParameterSerializer(Type t, int? identifierIndex = null)
        {
            _serializationType = t;

            var serializerType = typeof(CompiledParameterSerializer<>);
            // For example, t = Foo builds CompiledParameterSerializer<Foo>, with identifierIndex
            // as its only constructor argument.
            _serializer = Activator.CreateInstance(serializerType.MakeGenericType(t), identifierIndex);
        }

        public void DeserializeParametersInto(Dictionary<ParameterIdentifier, object> parameters, dynamic obj)
        {
            Check.Type(obj, _serializationType);
            UncheckedDeserializeParametersInto(parameters, obj);
        }

        /// <summary>
        /// The association queries skip Check.Type and hand obj straight to the wrapped serializer.
        /// </summary>
        public IEnumerable<ParameterIdentifier> ParameterAssociations(dynamic obj)
            => _serializer.ParameterAssociations(obj);

        public IEnumerable<ParameterIdentifier> RequiredParameterAssociations(dynamic obj)
            => _serializer.RequiredParameterAssociations(obj);

        public IEnumerable<ParameterIdentifier> OptionalParameterAssociations(dynamic obj)
            => _serializer.OptionalParameterAssociations(obj);

        /// <summary>
        /// Skips Check.Type. The public DeserializeParametersInto calls this only after that check.
        /// </summary>
        internal void UncheckedDeserializeParametersInto(Dictionary<ParameterIdentifier, object> parameters, dynamic obj)
            => _serializer.DeserializeParametersInto(parameters, obj);

        public Dictionary<ParameterIdentifier, object> GetParameterValues(dynamic obj)
        {
            Check.Type(obj, _serializationType);
            return UncheckedGetParameterValues(obj);
        }


        /// <summary>
        /// Also skips Check.Type. GetParameterValues reaches this only after the check.
        /// </summary>
        internal Dictionary<ParameterIdentifier, object> UncheckedGetParameterValues(dynamic obj)
            => _serializer.GetParameterValues(obj);
    }
}
