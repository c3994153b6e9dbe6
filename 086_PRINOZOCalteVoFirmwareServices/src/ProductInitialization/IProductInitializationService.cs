/*
 * Declares one awaitable operation that initializes a hearing aid from four caller-supplied
 * inputs: the firmware configuration version, the marketed configuration, a parameter set provider
 * and an electro-acoustic model.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.ProductInitialization
{
    public interface IProductInitializationService
    {
        Task InitializeAidAsync(FirmwareConfigurationVersion firmwareConfigVersion, IMarketedHearingAidConfiguration marketedHearingAidConfiguration, IParameterSetProvider parameterSetProvider, IElectroAcousticModel eaModel);
    }
}
