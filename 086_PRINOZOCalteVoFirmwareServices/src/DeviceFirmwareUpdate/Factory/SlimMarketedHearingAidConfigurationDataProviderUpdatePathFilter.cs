/*
 * Lists the update paths a device can take from its current firmware version and marketed
 * hearing-aid configuration key. It builds a marketed configuration from the key and pairs it with
 * the firmware version. It then asks the product update data for the defined paths and keeps only
 * those whose target configuration the instrument configuration provider can resolve. Finally it
 * logs a summary and returns the surviving paths. The factory, logger and application cache are
 * fixed per instance, while the repository container comes with each call.
 */
using System.Text;
using System.Linq;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Factory;

public class SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter
{
    private static SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter _common = null;
    /// <summary>
    /// Shared instance, created on first read through ThreadSafe.LazyInit on the static field.
    /// </summary>
    public static SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter Common => ThreadSafe.LazyInit(ref _common);

    private readonly IMarketedHearingAidConfigurationFactory _mhacFactory;
    private readonly ICategorizedLogger _log;
    private readonly IApplicationCache _applicationCache;

    /// <summary>
    /// Uses the common configuration factory and a DFU-category logger; with no cache override,
    /// ApplicationCache.Common is used.
    /// </summary>
    public SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter() :
        this(
            MarketedHearingAidConfigurationFactory.Common,
            Logger.Common().BindCategory("DFU"))
    {
    }

    public SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter(
        IMarketedHearingAidConfigurationFactory mhacFactory,
        ICategorizedLogger log,
        IApplicationCache ? applicationCacheOverride = null)
    {
        _mhacFactory = mhacFactory.ThrowIfNull(nameof(mhacFactory));
        _log = log.ThrowIfNull(nameof(log));
        _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
    }
    
    public IReadOnlyCollection<ProductUpdateDataRecord> GetUpdatePathsForDeviceAllowedByDataProvider(
        RepositoryContainer dataAccess, FirmwareVersion sourceFirmwareVersion,
        IMarketedHearingAidConfigurationKey sourceDeviceConfigurationKey,
        ICategorizedLogger? log = null)
    {
        // All three inputs are required; only log may be null, and it then falls back to a fresh
        // DFU-category logger.
        dataAccess.ThrowIfNull(nameof(dataAccess));
        sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
        sourceDeviceConfigurationKey.ThrowIfNull(nameof(sourceDeviceConfigurationKey));

        var instrumentConfigurationProvider = dataAccess.GetRepositoryOrThrowIfMissing<IInstrumentConfigurationProvider>();
        var productUpgradeDataProvider = dataAccess.GetRepositoryOrThrowIfMissing<IProductUpdateDataProvider>();
        
        // Does throw if the caller supplied device key was not valid somehow.
        var sourceMarketedHa = _mhacFactory.CreateMarketedHearingAidConfiguration(sourceDeviceConfigurationKey, dataAccess, _applicationCache);
        var sourceMarketedFirmwareVersion = new MarketedFirmwareVersion(sourceFirmwareVersion, sourceMarketedHa);

        // A path survives only when the provider returns a non-null target configuration for its
        // target version, firmware configuration version and logical parameter interface version;
        // that lookup logs through the instance logger, not the log argument.
        var supportedDeviceUpgradePaths = sourceMarketedFirmwareVersion.GetDefinedUpdatePathsFromDataAccessRepository(dataAccess)
            // Check that we would be able to get the corresponding firmware config version. Else
            //   we would not be able to perform any config upgrade.
            .Where(eachPath => instrumentConfigurationProvider.GetTargetFirmwareMarketedHearingAidConfiguration(
                                    sourceMarketedFirmwareVersion.MarketedHearingAidConfiguration,
                                    eachPath.TargetVersion,
                                    eachPath.TargetFirmwareConfigurationVersion,
                                    _log,
                                    eachPath.TargetLogicalParameterInterfaceVersion) != null).AsReadOnlyCollection();

        var supportedDeviceUpgradePathsDebugHeader = $"Found {supportedDeviceUpgradePaths.Count} update paths for source Firmware Version: {sourceFirmwareVersion}, MHAC Key: {sourceDeviceConfigurationKey}";
        // Presizes the builder at the header length plus 256 characters per path, so a
        // 100-character header and 3 paths give an initial capacity of 868.
        var supportedDeviceUpgradePathsDebugStringBuilder = new StringBuilder(supportedDeviceUpgradePathsDebugHeader.Length + supportedDeviceUpgradePaths.Count * 256);
        supportedDeviceUpgradePathsDebugStringBuilder.AppendLine(supportedDeviceUpgradePathsDebugHeader);
        // One tab-indented line per path follows the header; the builder's ToString is then handed
        // over as a delegate, so the final string is produced only when the logger invokes it.
        foreach (var path in supportedDeviceUpgradePaths)
        {
            supportedDeviceUpgradePathsDebugStringBuilder.AppendLine($"\tTarget version: {path.TargetVersion}, firmware config: {path.TargetFirmwareConfigurationVersion}, HAC ID: {path.TargetHearingAidConfigurationId}, MML: {path.TargetMasterMarketingLineId}");
        }

        (log ?? Logger.Common().BindCategory("DFU")).Info(supportedDeviceUpgradePathsDebugStringBuilder.ToString);
       
        return supportedDeviceUpgradePaths;
    }
}
