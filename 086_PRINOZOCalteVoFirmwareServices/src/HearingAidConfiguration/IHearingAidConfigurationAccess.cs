/*
 * Reads the stored configuration key, either synchronously or asynchronously, and serializes or
 * writes a full configuration for a given firmware configuration version.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration
{
    /// <summary>
    /// Reads the marketed hearing aid configuration key a hearing aid stores, and writes one.
    /// </summary>
    public interface IHearingAidConfigurationAccess
    {
        IMarketedHearingAidConfigurationKey ReadHearingAidConfigurationKey();

        Task<IMarketedHearingAidConfigurationKey> ReadHearingAidConfigurationKeyAsync();

        /// <summary>
        /// Returns the configuration as DigitalInstrumentValues for the given version; the
        /// asynchronous write below takes the same two arguments.
        /// </summary>
        DigitalInstrumentValues SerializeHearingAidConfiguration(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        Task WriteHearingAidConfigurationAsync(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
