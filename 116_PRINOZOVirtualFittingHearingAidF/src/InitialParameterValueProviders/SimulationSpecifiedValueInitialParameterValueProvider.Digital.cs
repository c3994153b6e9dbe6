using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Parameters;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public partial class SimulationSpecifiedValueInitialParameterValueProvider
    {
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // As the modeled values: the first non-null source wins; digital values are returned as they are, and
            // anchored values go through the device's electro-acoustic model first.
            return this.DigitalInstrumentValues ?? this.ModeledInstrumentValues?.ToDigitalValues() ?? this.ReadOnlyModeledInstrumentValues?.ToDigitalValues() ?? this.AnchoredInstrumentValues?.ToModeledValues(virtualHearingAid.ElectroAcousticModel).ToDigitalValues();
        }
    }
}
