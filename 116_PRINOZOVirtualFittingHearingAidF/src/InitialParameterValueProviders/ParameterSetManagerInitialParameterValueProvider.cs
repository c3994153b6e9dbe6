/*
 * Supplies initial parameter values for a virtual hearing aid from a parameter set provider,
 * reading either firmware-update defaults or factory settings depending on a constructor flag.
 * Both public methods share one loader, which rejects sets with partial element values and keeps
 * only the requested identifiers. The modeled path converts the kept values through the
 * electro-acoustic model, and the digital path converts them without acoustic values. On Piccolo
 * platforms, requested identifiers still unmatched go first to the multi-element provider, which
 * is fed the full unfiltered set. They then go to the matrix-defining provider, which is fed the
 * values gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public class ParameterSetManagerInitialParameterValueProvider : IInitialParameterValueProvider
    {
        private readonly IParameterSetProvider _parameterSetProvider;

        /// <summary>
        /// Fixed at construction; when true the loader asks for firmware-update defaults, otherwise
        /// for factory settings, for every call on this instance.
        /// </summary>
        private readonly bool _useFirmwareUpdateInitialValues;

        public ParameterSetManagerInitialParameterValueProvider(IParameterSetProvider parameterSetProvider, bool useFirmwareUpdateInitialValues = false)
        {
            this._parameterSetProvider = parameterSetProvider.ThrowIfNull("parameterSetProvider");
            this._useFirmwareUpdateInitialValues = useFirmwareUpdateInitialValues;
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Two views come back: anchoredValues is the whole set from the provider, while
            // filtered holds only entries whose identifiers were requested.
            this.LoadAnchoredValuesFromParameterSetProvider(virtualHearingAid, parameterIdentifiers, out var anchoredValues, out var filtered);
            ModeledInstrumentValues modeledInstrumentValues = filtered.ToModeledValues(virtualHearingAid.ElectroAcousticModel);
            if (virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // Deferred query, re-evaluated on each enumeration, which is harmless because
                // filtered is not changed afterwards. Example: request {A, B[0], B[1]} with only A
                // in filtered leaves B[0] and B[1].
                IEnumerable<ParameterIdentifier> remainingParameterIdentifiers = parameterIdentifiers.Where((ParameterIdentifier a) => !filtered.Keys.Contains(a));
                // Given the unfiltered set, because a requested per-element identifier such as
                // B[0] can only be served from a stored element-less base entry, which filtering
                // would have removed.
                PiccoloMultiElementParameterInitialValueProvider piccoloMultiElementParameterInitialValueProvider = new PiccoloMultiElementParameterInitialValueProvider(anchoredValues.AnchoredInstrumentValues);
                modeledInstrumentValues.AddRange(piccoloMultiElementParameterInitialValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid, remainingParameterIdentifiers, digitalParameterValuesQuantizer));
                // Built from the collection after the multi-element results were added, so it can
                // copy values that step produced; swapping the two steps would hide them.
                PiccoloMatrixDefiningInitialParameterValueProvider piccoloMatrixDefiningInitialParameterValueProvider = new PiccoloMatrixDefiningInitialParameterValueProvider(modeledInstrumentValues);
                modeledInstrumentValues.AddRange(piccoloMatrixDefiningInitialParameterValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid, remainingParameterIdentifiers, digitalParameterValuesQuantizer));
            }
            return modeledInstrumentValues;
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            this.LoadAnchoredValuesFromParameterSetProvider(virtualHearingAid, parameterIdentifiers, out var initialSettingProviderValues, out var filtered);
            // Same flow as the modeled method, but the conversion needs the firmware configuration
            // version and the creation data's common data path instead of the electro-acoustic
            // model.
            DigitalInstrumentValues digitalInstrumentValues = filtered.ToDigitalValuesExcludingAcoustic(virtualHearingAid.FirmwareConfigurationVersion, virtualHearingAid.VirtualHearingAidCreationData.CommonDataPath);
            if (virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                IEnumerable<ParameterIdentifier> remainingParameterIdentifiers = parameterIdentifiers.Where((ParameterIdentifier a) => !filtered.Keys.Contains(a));
                PiccoloMultiElementParameterInitialValueProvider piccoloMultiElementParameterInitialValueProvider = new PiccoloMultiElementParameterInitialValueProvider(initialSettingProviderValues.AnchoredInstrumentValues);
                digitalInstrumentValues.AddRange(piccoloMultiElementParameterInitialValueProvider.GetInitialDigitalInstrumentValues(virtualHearingAid, remainingParameterIdentifiers, digitalParameterValuesQuantizer));
                PiccoloMatrixDefiningInitialParameterValueProvider piccoloMatrixDefiningInitialParameterValueProvider = new PiccoloMatrixDefiningInitialParameterValueProvider(digitalInstrumentValues);
                digitalInstrumentValues.AddRange(piccoloMatrixDefiningInitialParameterValueProvider.GetInitialDigitalInstrumentValues(virtualHearingAid, remainingParameterIdentifiers, digitalParameterValuesQuantizer));
            }
            return digitalInstrumentValues;
        }

        private void LoadAnchoredValuesFromParameterSetProvider(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, out IAnchoredInstrumentElementValues anchoredValues, out AnchoredInstrumentValues filtered)
        {
            if (this._useFirmwareUpdateInitialValues)
            {
                anchoredValues = this._parameterSetProvider.GetFirmwareUpdateDefaultParameterValues(virtualHearingAid.HearingAidConfiguration, virtualHearingAid.FirmwareConfigurationVersion, virtualHearingAid.ManufacturingVariationPackageId);
            }
            else
            {
                anchoredValues = this._parameterSetProvider.GetFactorySettingParameterValues(virtualHearingAid.HearingAidConfiguration, virtualHearingAid.FirmwareConfigurationVersion, virtualHearingAid.ManufacturingVariationPackageId);
            }
            // The check runs before filtering, so a partial value anywhere in the set throws, even
            // for parameters nobody requested.
            if (anchoredValues.PartialInstrumentValues.Any())
            {
                throw new InvalidOperationException("Initial parameter values cannot be determined because PSM is missing values for one or more parameter elements.");
            }
            // Collapses duplicate requests and gives fast lookups; a requested identifier the
            // provider does not hold is simply absent from the result, with no error.
            HashSet<ParameterIdentifier> distinctKeys = parameterIdentifiers.ToHashSet();
            filtered = new AnchoredInstrumentValues(anchoredValues.AnchoredInstrumentValues.Where((KeyValuePair<ParameterIdentifier, object> kvp) => distinctKeys.Contains(kvp.Key)));
        }
    }
}
