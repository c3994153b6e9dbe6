using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.HearingAid
{
    /// <summary>
    /// Gives initial parameter values read from the connected device (made by
    /// <c>CreateLiveInitialParameterValueProvider</c>): the requested parameters the device holds, read through its
    /// parameter access; parameters it does not hold are left to the virtual hearing aid's other providers.
    /// </summary>
    internal class LiveDeviceInitialParameterValueProvider : IInitialParameterValueProvider
    {
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        public LiveDeviceInitialParameterValueProvider(IDigitalParameterAccess digitalParameterAccess)
        {
            _digitalParameterAccess = digitalParameterAccess.ThrowIfNull(nameof(digitalParameterAccess));
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return GetInitialDigitalInstrumentValues(virtualHearingAid, parameterIdentifiers, digitalParameterValuesQuantizer).ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return _digitalParameterAccess.ReadValues(parameterIdentifiers.Where(_digitalParameterAccess.Contains).ToList());
        }
    }
}
