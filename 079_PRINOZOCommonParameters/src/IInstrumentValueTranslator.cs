/*
 * Converts DigitalInstrumentValues between custom and serialized parameter forms, maps parameter
 * identifiers through normalization and back, lists the parameters the translation adds or
 * removes, and can override a parameter's element count.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters
{
    public interface IInstrumentValueTranslator
    {
        /// <summary>
        /// The optional set, null by default, overrides which parameters the result includes.
        /// </summary>
        DigitalInstrumentValues DeserializeCustomParameters(DigitalInstrumentValues input, ISet<ParameterIdentifier> parametersToIncludeOverride = null);

        /// <summary>
        /// The callback takes parameter identifiers and returns extra values keyed by identifier.
        /// </summary>
        DigitalInstrumentValues SerializeCustomParameters(DigitalInstrumentValues input,
            Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> getAdditionalParameters);
        
        IEnumerable<ParameterIdentifier> NormalizeParameters(IEnumerable<ParameterIdentifier> parameters);
        IEnumerable<ParameterIdentifier> DenormalizeParameters(IEnumerable<ParameterIdentifier> parameters);
        IEnumerable<ParameterIdentifier> AddedParameters { get; }
        IEnumerable<ParameterIdentifier> RemovedParameters { get; }
        int? OverrideElementCount(ParameterIdentifier parameterName);
    }
}
