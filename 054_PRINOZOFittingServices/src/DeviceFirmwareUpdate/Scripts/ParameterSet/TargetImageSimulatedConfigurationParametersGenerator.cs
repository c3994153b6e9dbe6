/*
 * Produces target firmware parameter values from a simulated hearing aid or from shipping data.
 * SerializeSimulatedTargetImageHearingAid pushes the writable target image parameters into a
 * virtual hearing aid, reads back what the aid serializes, and adds back any entries that did not
 * come back. GetFactorySettingsDigitalInstrumentValues fetches shipping values for a configuration
 * and firmware version. Both methods pass their result through the electro-acoustic model's
 * modeled form and back to digital values before returning it.
 */
#nullable enable

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public class TargetImageSimulatedConfigurationParametersGenerator : ITargetImageSimulatedConfigurationParametersGenerator
    {
        private readonly IParameterSetProvider _parameterSetProvider;
        private readonly ICategorizedLogger _logger;

        public TargetImageSimulatedConfigurationParametersGenerator(
            IParameterSetProvider parameterSetProvider,
            ICategorizedLogger logger
        )
        {
            _parameterSetProvider = parameterSetProvider.ThrowIfNull(nameof(parameterSetProvider));
            _logger = logger.ThrowIfNull(nameof(logger));
        }



        /// <summary>
        /// Deserialize changes the virtual hearing aid's state, so the caller's instance holds the
        /// target image values after this call.
        /// </summary>
        public DigitalInstrumentValues SerializeSimulatedTargetImageHearingAid(IVirtualHearingAid virtualHearingAid, DigitalInstrumentValues targetImageParameters)
        {
            IElectroAcousticModel eam = virtualHearingAid.ElectroAcousticModel;


            // Parameters the orchestrator registers as read-only are dropped before deserializing,
            // so they are never written into the virtual aid.
            var deserializeParams = new DigitalInstrumentValues(targetImageParameters.Where(paramPair => !virtualHearingAid.SerializationOrchestrator.GetIsParameterRegisteredAsReadOnly(paramPair.Key)));

            virtualHearingAid.SerializationOrchestrator.Deserialize(deserializeParams.ToModeledValues(virtualHearingAid.ElectroAcousticModel));

            // Serialize must follow Deserialize, so the output reflects the image just loaded.
            // Entries absent from this output keep their input values in the returned result.
            var postDeserializeParams = virtualHearingAid.SerializationOrchestrator.Serialize().ToDigitalValues();

            // Stateless params won't echo back from serialization, so we merge them back in here for complete image parameters data.
            return new DigitalInstrumentValues(new DigitalInstrumentValues(postDeserializeParams.Concat(deserializeParams.Except(postDeserializeParams.Keys))).ToModeledValues(virtualHearingAid.ElectroAcousticModel).ToDigitalValues());
        }

        public DigitalInstrumentValues GetFactorySettingsDigitalInstrumentValues(IHearingAidConfiguration targetHearingAidConfiguration, IElectroAcousticModel targetElectroAcousticModel, FirmwareConfigurationVersion targetFirmwareConfiguration,int manufacturingVariationId = 0 )
        {
            targetHearingAidConfiguration.ThrowIfNull(nameof(targetHearingAidConfiguration));
            targetElectroAcousticModel.ThrowIfNull(nameof(targetElectroAcousticModel));
            targetFirmwareConfiguration.ThrowIfNull(nameof(targetFirmwareConfiguration));
            

            // The manufacturing variation id defaults to 0 when not given. Only the anchored
            // instrument values are used, converted to the target model and back to digital
            // values.
            return _parameterSetProvider.GetShippingParameterValues(targetHearingAidConfiguration, targetFirmwareConfiguration, manufacturingVariationId).AnchoredInstrumentValues.ToModeledValues(targetElectroAcousticModel).ToDigitalValues();
        }
    }
}
