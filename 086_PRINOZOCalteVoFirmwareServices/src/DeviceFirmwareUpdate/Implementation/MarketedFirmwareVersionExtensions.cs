/*
 * Looks up the update paths defined for a marketed firmware version by passing its plain version
 * and marketed hearing-aid configuration to the IProductUpdateDataProvider held in the given
 * repository container.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Implementation;

public static class MarketedFirmwareVersionExtensions
{
    public static IReadOnlyList<ProductUpdateDataRecord> GetDefinedUpdatePathsFromDataAccessRepository(
        this MarketedFirmwareVersion sourceMarketedVersion, RepositoryContainer repositoryContainer)
    {
        sourceMarketedVersion.ThrowIfNull(nameof(sourceMarketedVersion));
        // Throws if the container has no product update data provider; no filtering happens here,
        // and the provider's list is returned as it comes.
        var productUpgradeDataProvider = repositoryContainer.GetRepositoryOrThrowIfMissing<IProductUpdateDataProvider>();
        var hearingAidConfiguration = sourceMarketedVersion.MarketedHearingAidConfiguration;
        var supportedDeviceUpgradePaths = productUpgradeDataProvider.GetSupportedUpdates(sourceMarketedVersion.Version, hearingAidConfiguration);
        return supportedDeviceUpgradePaths;
    }
}
