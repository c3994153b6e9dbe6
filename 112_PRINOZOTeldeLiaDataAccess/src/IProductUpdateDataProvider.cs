using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The firmware update export: the updates a marketed configuration may take from a firmware
    /// version, what an update path preserves, and the firmware defaults of a target.
    /// </summary>
    public interface IProductUpdateDataProvider
    {
        IReadOnlyList<ProductUpdateDataRecord> GetSupportedUpdates(FirmwareVersion sourceFirmwareVersion, IMarketedHearingAidConfiguration marketedHearingAidConfiguration);

        IReadOnlyCollection<LogicalEntityPreservationTarget> GetPreservationTargetsForUpdatePath(MarketedFirmwareVersion sourceFirmwareVersion, MarketedFirmwareVersion targetFirmwareVersion);

        Task<DigitalInstrumentValues> GetFirmwareDefaultDigitalInstrumentValuesAsync(FirmwareVersion firmwareVersion, string parameterSetStyle, ILogicalFirmwareMetadata firmwareMetadata, ICategorizedLogger log);
    }
}
