/*
 * Answers which firmware versions a connected device can be updated to, based on its marketed
 * hearing-aid configuration. It reads the configuration key from the device and checks that a
 * marketed configuration can be built from it. It then reads the current firmware version and lets
 * the path filter keep only paths whose target configuration resolves, turning each into a version
 * tuple. If no marketed configuration can be built from the key, the device gets an empty result
 * instead of an exception. Device commands and the optional cache come in as injected
 * dependencies; data access, logger and factory come through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Factory;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Implementation;

public class MarketedHearingAidConfigurationUpdatePackageAvailabilityProvider : IDeviceFirmwareUpdatePackageAvailabilityProvider
{
    [NeedsDependency]
    private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;
    [NeedsDependency]
    private readonly IFirmwareVersionCommand _firmwareVersionCommand;
    private readonly IMarketedHearingAidConfigurationFactory _marketedHearingAidConfigurationFactory;
    [NeedsDependency(Required = false)]
    private readonly IApplicationCache _applicationCacheOverride;
    private readonly RepositoryContainer _dataAccess;
    private readonly ICategorizedLogger _log;
    private readonly SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter _marketedConfigurationUpdatePathFilter;

    public MarketedHearingAidConfigurationUpdatePackageAvailabilityProvider(
        RepositoryContainer dataAccess,
        ICategorizedLogger? log = null,
        IMarketedHearingAidConfigurationFactory? mhacFactoryOverride = null)
    {
        _dataAccess = dataAccess.ThrowIfNull(nameof(dataAccess));
        _log = log ?? Logger.Common().BindCategory("DFU");
        _marketedHearingAidConfigurationFactory =
            mhacFactoryOverride ?? MarketedHearingAidConfigurationFactory.Common;
        // The filter receives whatever _applicationCacheOverride holds while the constructor runs;
        // a null value there makes the filter use ApplicationCache.Common.
        _marketedConfigurationUpdatePathFilter = new(_marketedHearingAidConfigurationFactory, _log, _applicationCacheOverride);
    }

    public async Task<IReadOnlyCollection<(FirmwareVersion firmwareVersion, FirmwareConfigurationVersion
            firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)>>
        GetAvailableFirmwareUpdateVersionsPathsAsync()
    {
        _log.Info($"{nameof(GetAvailableFirmwareUpdateVersionsPathsAsync)} called.");
        IMarketedHearingAidConfigurationKey deviceMarketedHearingAidConfigurationKey =
            await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
        try
        {
            // The configuration is built only as a validity check and the result is discarded; any
            // exception is taken to mean the device is not branded.
            _marketedHearingAidConfigurationFactory.CreateMarketedHearingAidConfiguration(
                deviceMarketedHearingAidConfigurationKey, _dataAccess, _applicationCacheOverride);
        }
        catch (Exception ex)
        {
            _log.Info($"Unable to create a marketed hearing aid configuration from key {deviceMarketedHearingAidConfigurationKey}. " +
                      "The device is likely not branded.");
            _log.Debug($"Caught {ex.Message} attempting to create a marketed hearing aid configuration from key {deviceMarketedHearingAidConfigurationKey}", ex);
            // An empty list means there are no marketed update paths; the tuple element names
            // differ from the return type, but C# treats the two as the same tuple type.
            return new List<(FirmwareVersion Version, FirmwareConfigurationVersion FirmwareConfigurationVersion, ILogicalParameterInterfaceVersion InterfaceVersion)>();
        }

        // From here on, exceptions are not caught, including those from the filter's own rebuild
        // of the configuration, so they reach the caller.
        var firmwareVersion = await _firmwareVersionCommand.GetFirmwareVersionAsync(false).ConfigureAwait(false);

        var marketedUpdatePaths =
            _marketedConfigurationUpdatePathFilter.GetUpdatePathsForDeviceAllowedByDataProvider(_dataAccess, firmwareVersion,
                deviceMarketedHearingAidConfigurationKey, _log);

        // Each surviving record becomes a tuple of target version, firmware configuration version
        // and logical parameter interface version.
        return marketedUpdatePaths
            .Select(path => (path.TargetVersion, path.TargetFirmwareConfigurationVersion,
                path.TargetLogicalParameterInterfaceVersion)).AsReadOnlyCollection();
    }
}
