using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using JetBrains.Annotations;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Easily create the currently programming values for a device.
    /// </summary>
    public class ParameterSetValueProviderFactory : IParameterSetValueProviderFactory
    {
        /// <summary>
        /// used to create the hearing aid configuration of the device.
        /// </summary>
        private readonly IHearingAidConfigurationFactory _hearingAidConfigurationFactory;

        /// <summary>
        /// used to get the default parameter values
        /// </summary>
        [NeedsDependency]
        private readonly IParameterSetProvider _parameterSetProvider;

        /// <summary>
        /// The hearing-aid configuration factory is required; the parameter set provider is
        /// injected later as a dependency.
        /// </summary>
        public ParameterSetValueProviderFactory(
            [NotNull] IHearingAidConfigurationFactory hearingAidConfigurationFactory)
        {
            _hearingAidConfigurationFactory = hearingAidConfigurationFactory.ThrowIfNull(nameof(hearingAidConfigurationFactory));
        }

        /// <summary>
        /// Create a valueProvider without downloading from the instrument
        /// </summary>
        /// <param name="hearingAidConfiguration">the hearing aid configuration to provide values for</param>
        /// <returns>a new <see cref="IParameterSetValueProvider" /></returns>
        public IParameterSetValueProvider CreateValueProvider(
            IHearingAidConfiguration hearingAidConfiguration)
        {
            // Uses the given configuration directly, with no device read.
            return new ParameterSetValueProvider(hearingAidConfiguration, _parameterSetProvider);
        }

        /// <summary>
        /// Creates a new instance of a <see cref="IParameterSetValueProvider" />.
        /// </summary>
        /// <param name="isRecoveryFromFailedUpdate">if true it is in firmware recovery mode, false it is not in firmware recovery mode</param>
        /// <param name="commonDataPath">used to set up context</param>
        /// <param name="deviceBackupService">used to query for backups (can be null if isRecoveryFromFailedUpdate is false)</param>
        /// <returns>an awaitable task of a configuration described by the instanced transport.</returns>
        public async Task<IParameterSetValueProvider> CreateValueProviderAsync(
            bool isRecoveryFromFailedUpdate,
            [NotNull] ICommonDataPath commonDataPath,
            IDeviceBackupService deviceBackupService = null)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            IHearingAidConfiguration hearingAidConfiguration;
            // A recovery request without a backup service falls through to reading the
            // configuration from the device.
            if (isRecoveryFromFailedUpdate && deviceBackupService != null)
            {
                var path = deviceBackupService.GetRecoveryPath();
                // Recovery prefers the target version's configuration, falling back to the source
                // when the target has none.
                hearingAidConfiguration = path.TargetMarketedVersion?.MarketedHearingAidConfiguration ?? path.SourceMarketedVersion.MarketedHearingAidConfiguration;
            }
            else
            {
                // Normal path: the configuration is built from the device, or from the cache.
                hearingAidConfiguration = await _hearingAidConfigurationFactory
                    .CreateAidConfigurationAsync()
                    .ConfigureAwait(false);
            }
            return new ParameterSetValueProvider(
                    hearingAidConfiguration,
                    _parameterSetProvider);
        }

    }
}
