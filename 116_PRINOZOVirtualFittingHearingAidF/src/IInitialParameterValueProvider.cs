/*
 * Declares how a new virtual hearing aid gets its starting parameter values, once as modeled and
 * once as digital values, from the aid, the parameter identifiers wanted and a quantizer.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// Gives the values a new virtual hearing aid's parameters start with.
    /// </summary>
    public interface IInitialParameterValueProvider
    {
        /// <summary>
        /// An implementation may fill only part of the identifiers it is given.
        /// </summary>
        ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid,
            IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer);

        DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid,
            IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer);
    }
}
