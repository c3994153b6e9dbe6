/*
 * Declares a product firmware update path: its update type and urgency, a string key for its
 * label, and the marketed firmware versions it goes from and to.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    public interface IProductUpdatePath
    {
        UpdateTypes Type { get; }
        UpdateUrgency Urgency { get; }
        string LabelStringKey { get; }
        MarketedFirmwareVersion SourceMarketedVersion { get; }
        MarketedFirmwareVersion TargetMarketedVersion { get; }
    }
}
