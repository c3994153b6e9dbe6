/*
 * Quantizes a DigitalInstrumentValues set, returns the quantum values for given parameter
 * identifiers, and tells whether a single parameter is quantizable at all.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters
{
    public interface IDigitalParameterValuesQuantizer
    {
        DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues);
        DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers);
        bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier);
    }
}
