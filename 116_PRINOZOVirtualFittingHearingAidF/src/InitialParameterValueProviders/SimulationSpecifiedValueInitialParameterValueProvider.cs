/*
 * Returns caller-fixed modeled initial values whatever is requested. Each constructor stores
 * exactly one of four value forms and leaves the other three null. The modeled getter returns a
 * stored modeled set as it is, or converts whichever other form was given through the hearing
 * aid's electro-acoustic model. The requested identifiers and the quantizer are ignored.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public partial class SimulationSpecifiedValueInitialParameterValueProvider : IInitialParameterValueProvider
    {
        /// <summary>
        /// When set, this same instance is returned on every call, so changes made to it by a
        /// caller show in later results.
        /// </summary>
        private ModeledInstrumentValues ModeledInstrumentValues { get; }

        private DigitalInstrumentValues DigitalInstrumentValues { get; }

        private AnchoredInstrumentValues AnchoredInstrumentValues { get; }

        private ReadOnlyModeledInstrumentValues ReadOnlyModeledInstrumentValues { get; }

        public SimulationSpecifiedValueInitialParameterValueProvider(ModeledInstrumentValues initialModeledInstrumentValues)
        {
            this.ModeledInstrumentValues = initialModeledInstrumentValues.ThrowIfNull("initialModeledInstrumentValues");
        }

        public SimulationSpecifiedValueInitialParameterValueProvider(ReadOnlyModeledInstrumentValues initialReadOnlyModeledInstrumentValues)
        {
            this.ReadOnlyModeledInstrumentValues = initialReadOnlyModeledInstrumentValues.ThrowIfNull("initialReadOnlyModeledInstrumentValues");
        }

        public SimulationSpecifiedValueInitialParameterValueProvider(AnchoredInstrumentValues initialAnchoredInstrumentValues)
        {
            this.AnchoredInstrumentValues = initialAnchoredInstrumentValues.ThrowIfNull("initialAnchoredInstrumentValues");
        }

        public SimulationSpecifiedValueInitialParameterValueProvider(DigitalInstrumentValues initialDigitalInstrumentValues)
        {
            this.DigitalInstrumentValues = initialDigitalInstrumentValues.ThrowIfNull("initialDigitalInstrumentValues");
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Because only one form is non-null per instance, the chain picks the one that was
            // supplied. Example: an instance built from AnchoredInstrumentValues skips the first
            // two null forms and converts the anchored values on each call.
            return this.ModeledInstrumentValues ?? this.ReadOnlyModeledInstrumentValues?.ToModeledValues(virtualHearingAid.ElectroAcousticModel) ?? this.AnchoredInstrumentValues?.ToModeledValues(virtualHearingAid.ElectroAcousticModel) ?? this.DigitalInstrumentValues?.ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }
    }
}
