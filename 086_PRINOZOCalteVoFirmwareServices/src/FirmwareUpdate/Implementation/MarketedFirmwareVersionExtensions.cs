/*
 * Builds the update paths open to a marketed firmware version. The extension method takes the
 * product update data provider from the repository container and asks it for the updates supported
 * by the source version and its marketed hearing aid configuration. It then wraps each returned
 * record in a product update path that runs from the source version to a new marketed version,
 * built from the record's target version and null.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using JetBrains.Annotations;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Extensions to get product update related data from instances of <see cref="MarketedFirmwareVersion" />.
    /// </summary>
    public static class MarketedFirmwareVersionExtensions
    {
        public static IReadOnlyList<IProductUpdatePath> GetAvailableUpdatePaths(
            this MarketedFirmwareVersion sourceMarketedVersion,
            RepositoryContainer repositoryContainer,
            IApplicationCache applicationCacheOverride = null)
        {
            // A null source version is rejected before any repository lookup.
            sourceMarketedVersion.ThrowIfNull(nameof(sourceMarketedVersion));
            var updateDataProvider = repositoryContainer
                .GetRepositoryOrThrowIfMissing<IProductUpdateDataProvider>();


            var marketedHearingAidConfiguration = sourceMarketedVersion.MarketedHearingAidConfiguration;

            var updateDataRecords = updateDataProvider.GetSupportedUpdates(
                sourceMarketedVersion.Version,
                marketedHearingAidConfiguration);

            // Capacity matches the record count because each record yields exactly one path, in
            // provider order; no records gives an empty list.
            var updatePaths = new List<IProductUpdatePath>(updateDataRecords.Count);
            foreach (var update in updateDataRecords)
            {
                // The urgency is cast between enum types, so values carry over by number. A null
                // label key falls back to a fixed default key.
                updatePaths.Add(new ProductUpdatePath(
                    (PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths.UpdateUrgency)update.UpdateUrgency,
                    update.LabelStringKey ?? "Audiology_FFU_Honolulu1",
                    sourceMarketedVersion,
                    new MarketedFirmwareVersion(
                        update.TargetVersion,
                        null)));
            }

            return updatePaths;
        }
    }
}
