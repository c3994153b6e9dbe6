using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate
{
    /// <summary>
    /// Builds the hearing aid configuration of the connected device, from the key it stores or
    /// from given instrument values (recovery).
    /// </summary>
    public interface IHearingAidConfigurationFactory
    {
        Task<IHearingAidConfiguration> CreateAidConfigurationAsync(DigitalInstrumentValues instrumentValues = null);
    }
}
