/*
 * Initializes a hearing aid by building its full set of initial parameter values and writing them
 * to the device. The values come from the firmware version, the marketed configuration, the
 * parameter set provider and the electro-acoustic model.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.ProductInitialization.Implementation
{
    public class ProductInitializationService : IProductInitializationService
    {
        [NeedsDependency]
        private IDigitalParameterAccess _digitalParameterAccess;

        public async Task InitializeAidAsync(FirmwareConfigurationVersion firmwareConfigVersion,
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration, IParameterSetProvider parameterSetProvider,
            IElectroAcousticModel eaModel)
        {

            // A new compiled serializer factory is created for each initialization instead of
            // being injected.
            var paramSerializerFactory = new CompiledParameterSerializerFactory();
            var digitalInstrumentValues = await ProductInitializationDataProvider.Common.GetProductInitializationDataAsync(
                firmwareConfigVersion, marketedHearingAidConfiguration, parameterSetProvider, eaModel, paramSerializerFactory)
                .ConfigureAwait(false);

            // SetRamToNvmValue makes mirrored RAM parameters take the value written to NVM, so the
            // aid starts running with the stored configuration.
            _digitalParameterAccess.WriteValues(digitalInstrumentValues,
                   mirroredParameterOption: MirroredParameterOption.SetRamToNvmValue);
            // The method's task completes only after the device has accepted the commit.
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }
    }
}
