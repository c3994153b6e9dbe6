namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Reflection;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.DataAccess;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.LogicalModel.Entity;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Parameters;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.Parameters;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Factory;
    using PRINOZO.VirtualFitting.Services.Framework;
    using PRINOZO.VirtualFitting.Services.StatelessEnvironments;
    using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation;

    /// <summary>
    /// The service providing APIs for Custom memory and environment upgrades.
    /// </summary>
    public class CustomPresetUpgradeService : ICustomPresetUpgradeService, ICustomPresetUpgrader, IVirtualFittingService
    {
        // Factory for the custom memory and environment upgraders.
        private readonly ICustomPresetUpgraderFactory _factory;

        // The list of required parameters for the upgraders.
        private IReadOnlyList<ParameterIdentifier> _presetParameterIdentifiers;

        // The logical metadata for the connected device.
        private readonly ILogicalFirmwareMetadata _liveDeviceMetadata;

        // PRINOZO Logger.
        private readonly ICategorizedLogger _logger;

        // The Repository returned from the Database layer.
        private readonly RepositoryContainer _repo;

        /// <summary>
        /// Provides stateless environment data to service clients about the environments currently active on the HA.
        /// </summary>
        private readonly IStatelessEnvironmentsService _statelessEnvironmentsService;

        // Provided MHAC key for the current connected product to get stateless environment default and priority values.
        private IMarketedHearingAidConfigurationKey _mhacKey;

        // A pre-zurich memory upgrade service.
        private ZurichActivityBasedAdaptationPresetUpgrade _preZurichUpgradeService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPresetUpgradeService" /> class.
        /// </summary>
        /// <param name="liveDeviceMetadata">The <see cref="ILogicalFirmwareMetadata"/> metadata instance corresponding to the connected device.</param>
        /// <param name="logger">A <see cref="ICategorizedLogger"/> that provides logging capabilities with a category.</param>
        /// <param name="repo">The repository.</param>
        /// <param name="preZurichUpgradeService">(Optional) A pre-zurich memory upgrade service.</param>
        /// <param name="factory">(Optional) A factory for the custom memory and environment upgraders.</param>
        /// <param name="statelessEnvironmentsService">Provides stateless environment data to service clients about the environments currently active on the HA.</param>
        public CustomPresetUpgradeService(
            ILogicalFirmwareMetadata liveDeviceMetadata,
            ICategorizedLogger logger,
            RepositoryContainer repo,
            ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null,
            ICustomPresetUpgraderFactory factory = null,
            IStatelessEnvironmentsService statelessEnvironmentsService = null)
        {
            // Liveness metadata, logger and repository are required; the factory and stateless
            // environment service fall back to defaults when null.
            _liveDeviceMetadata = liveDeviceMetadata.ThrowIfNull(nameof(liveDeviceMetadata));
            _logger = logger.ThrowIfNull(nameof(logger));
            _repo = repo.ThrowIfNull(nameof(repo));
            _factory = factory != null ? factory : new CustomPresetUpgraderFactory();
            _statelessEnvironmentsService = statelessEnvironmentsService != null ? statelessEnvironmentsService : StatelessEnvironmentsService.Common;
            // This may remain null, and then no feature-upgrade parameters are added to the
            // required list.
            _preZurichUpgradeService = preZurichUpgradeService;
        }

        /// <summary>
        /// Determines if a custom memory or environment requires an upgrade.
        /// Returns false if the moment custom memory (tailored oob) contains the required parameters (moment-only). Otherwise we will be unable to read the original fit values for the deltas.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The <see cref="ILogicalParameterInterfaceVersion"/> of the LPI that the preset was saved in.</param>
        /// <param name="customPresetValues">The custom preset values needed to be upgraded.</param>
        /// <param name="customPresetType">The <see cref="CustomPresetType"/> of the custom memory or environment.</param>
        /// <param name="presetParameterValues">The live preset parameter values of the target device from the <see cref="GetRequiredPresetParameterIdentifiers(IMarketedHearingAidConfigurationKey)"/>.</param>
        /// <param name="mhacKey">The target device's mhac key used to get the appropriate original fit values.</param>
        /// <param name="customPresetEnvironment">(Optional) The environment the custom environment was saved in or (4) if a custom memory. Required for upgrading custom environments. Important to provide a value here so that the custom memory's environment can be matched to an environment in the parent preset to ensure to use the appropriate original fit values.</param>
        /// <param name="parentProfessionalPresetIndex">(Optional) The zero based index of the professional memory the custom memory was saved in. Required for upgrading custom memories.</param>
        /// <param name="edgeModeIntentIdentifier">(Optional) required by the custom edge mode upgraders. The desired intent identifier of the edge mode.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">(Optional) required by the custom edge mode upgraders. The desired feature library identifier of the edge mode.</param>
        public bool IsCustomPresetUpgradeRequired(
            ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion,
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            DigitalInstrumentValues presetParameterValues,
            IMarketedHearingAidConfigurationKey mhacKey,
            int? customPresetEnvironment = null,
            int? parentProfessionalPresetIndex = null,
            int? edgeModeIntentIdentifier = null,
            int? edgeModeAcousticEnvironmentIdentifier = null)
        {
            // Throws when any required identifier is missing, so
            // GetRequiredPresetParameterIdentifiers must have been called first to fill the cached
            // list.
            this.ValidatePresetParameterValues(presetParameterValues);
            return this._factory
                .GetUpgraderForCustomPresetType(customPresetType, this._liveDeviceMetadata, _logger, _repo, this._preZurichUpgradeService, this._statelessEnvironmentsService)
                .IsCustomPresetUpgradeRequired(
                    customPresetLogicalParameterInterfaceVersion,
                    customPresetValues,
                    customPresetType,
                    presetParameterValues,
                    mhacKey,
                    customPresetEnvironment,
                    parentProfessionalPresetIndex,
                    edgeModeIntentIdentifier,
                    edgeModeAcousticEnvironmentIdentifier);
        }

        /// <summary>
        /// Upgrades custom memory or environment values to be current with the LPI of the currently connected device.
        /// All of the optional parameters are optional IF you've already called <see cref="IsCustomPresetUpgradeRequired"/> and have the optional arguments previously prepared for <see cref="UpgradeCustomPresetAsync"/> to use.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The <see cref="ILogicalParameterInterfaceVersion"/> of the logical definition the custom memory or environment was saved against.</param>
        /// <param name="customPresetValues">The custom memory or environment parameter values to upgrade.</param>
        /// <param name="customPresetType">The <see cref="CustomPresetType"/> of the custom memory or environment.</param>
        /// <param name="presetParameterValues">The live preset parameter values of the target device from the <see cref="GetRequiredPresetParameterIdentifiers(IMarketedHearingAidConfigurationKey)"/>.</param>
        /// <param name="mhacKey">The target device's mhac key used to get the appropriate original fit values.</param>
        /// <param name="customPresetEnvironment">(Optional) required by the custom environment upgraders. The environment the custom environment was saved in via its type identifier.</param>
        /// <param name="parentProfessionalPresetIndex">(Optional) required by the custom memory upgraders. The zero based index of the parent professional memory the custom memory was saved in.</param>
        /// <param name="edgeModeIntentIdentifier">(Optional) required by the custom edge mode upgraders. The desired intent identifier of the edge mode.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">(Optional) required by the custom edge mode upgraders. The desired feature library identifier of the edge mode.</param>
        /// <returns>The upgraded custom memory or environment values.</returns>
        public Task<DigitalInstrumentValues> UpgradeCustomPresetAsync(
            ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion,
            DigitalInstrumentValues customPresetValues,
            CustomPresetType customPresetType,
            DigitalInstrumentValues presetParameterValues,
            IMarketedHearingAidConfigurationKey mhacKey,
            int? customPresetEnvironment = null,
            int? parentProfessionalPresetIndex = null,
            int? edgeModeIntentIdentifier = null,
            int? edgeModeAcousticEnvironmentIdentifier = null)
        {
            // The same validation as the check, so both calls require values read using the
            // required identifier list.
            this.ValidatePresetParameterValues(presetParameterValues);
            return this._factory
                .GetUpgraderForCustomPresetType(customPresetType, this._liveDeviceMetadata, _logger, _repo, this._preZurichUpgradeService, this._statelessEnvironmentsService)
                .UpgradeCustomPresetAsync(
                    customPresetLogicalParameterInterfaceVersion,
                    customPresetValues,
                    customPresetType,
                    presetParameterValues,
                    mhacKey,
                    customPresetEnvironment,
                    parentProfessionalPresetIndex,
                    edgeModeIntentIdentifier,
                    edgeModeAcousticEnvironmentIdentifier);
        }

        /// <summary>
        /// Gets a list of the required parameter identifiers needed to be passed as the <paramref name="presetParameterValues"/> parameter in <see cref="IsCustomPresetUpgradeRequired"/> and <see cref="UpgradeCustomPresetAsync"/>.
        ///  NOTE: The memory against the device - the preset index of which we don't know before hand - must be at a custom state (moment -only) or no parsing will be required and therefore not retrieve the original fit(factory programmed) parameters used for the upgrade.
        /// </summary>
        /// <param name="mhacKey">The mhac key of the live device.</param>
        public IReadOnlyList<ParameterIdentifier> GetRequiredPresetParameterIdentifiers(IMarketedHearingAidConfigurationKey mhacKey)
        {
            // The cache is keyed only on the last key passed in; a different key rebuilds the list
            // and replaces the cached one.
            if (this._mhacKey == mhacKey && this._presetParameterIdentifiers != null)
            {
                return this._presetParameterIdentifiers;
            }

            // The key is stored before the build, so an exception below leaves it set while the
            // list stays at its old value.
            this._mhacKey = mhacKey;

            int memoryCount = 0;
            foreach (ILogicalParameterContext context in this._liveDeviceMetadata.Contexts)
            {
                // Counts contexts named Memory1 to Memory5; fewer than five stops the build, while
                // duplicates would let the count reach five anyway.
                for (int i = 1; i <= 5; i++)
                {
                    if (context.Name == $"Memory{i}")
                    {
                        memoryCount++;
                    }
                }
            }

            if (memoryCount < 5)
            {
                throw new System.InvalidOperationException("A device without exactly 5 memories in it's LPI definition is currently not supported.");
            }

            List<ParameterIdentifier> parameters = new List<ParameterIdentifier>();

            // MECs only exist in memories. Output Limiter has the MEC Per Memory Group
            ushort mecPerMemoryGroupId = 2;
            // Every parameter of every group in these contexts is included, not only those in the
            // group used to pick the context.
            foreach (var context in this._liveDeviceMetadata.Contexts.Where(n => n.Groups.ContainsKey(mecPerMemoryGroupId)))
            {
                // Skip the memory names context.
                const ushort memoryNamesId = 66;
                if (context.Id == memoryNamesId)
                {
                    continue;
                }

                foreach (var pair in context.Groups)
                {
                    foreach (var value in pair.Value.Parameters)
                    {
                        parameters.Add(new ParameterIdentifier(context.Name, value.Value.Name));
                    }
                }
            }

            // Adaptive Tuning Engine.
            ushort adaptiveTuningPerAcousticEnvironment = 915;
            foreach (ILogicalParameterContext context in this._liveDeviceMetadata.Contexts.Where(c => c.Groups.ContainsKey(adaptiveTuningPerAcousticEnvironment)))
            {
                foreach (KeyValuePair<ushort, ILogicalParameterGroup> group in context.Groups)
                {
                    foreach (KeyValuePair<ushort, ILogicalParameter> value in group.Value.Parameters)
                    {
                        parameters.Add(new ParameterIdentifier(context.Name, value.Value.Name));
                    }
                }
            }

            // Stateless Environments
            foreach (System.Reflection.PropertyInfo environmentInfo in typeof(EnvironmentName).GetProperties())
            {
                // The supported check does not depend on the preset index, so an unsupported
                // environment is skipped for all five presets.
                for (int preset = 0; preset < 5; preset++)
                {
                    if (!StatelessEnvironmentsService.EnvironmentIsSupported(new EnvironmentName(environmentInfo.Name)))
                    {
                        continue;
                    }

                    var statelessParams = this._statelessEnvironmentsService.GetParametersToRead(mhacKey, this._repo, new EnvironmentName(environmentInfo.Name), preset);
                    foreach (ParameterIdentifier identifier in statelessParams)
                    {
                        // Duplicates are filtered here and again by Distinct below, so the list
                        // holds each identifier once.
                        if (!parameters.Contains(identifier))
                        {
                            parameters.Add(identifier);
                        }
                    }
                }
            }

            // Needed by the memory environment matching in CustomPresetUpgrader for standard
            // custom memories.
            parameters.Add(PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda.MemoryEnvironments);

            // Feature upgrading members required. (Binaurals in custom presets)
            if (this._preZurichUpgradeService != null)
            {
                parameters.AddRange(this._preZurichUpgradeService.RequiredParameterValues);
            }

            this._presetParameterIdentifiers = parameters.Distinct().ToList();

            return this._presetParameterIdentifiers;
        }

        // Checks if the required parameters are present in the provided presetParameterValues.
        private bool AreRequiredParametersPresent(DigitalInstrumentValues presetParameterValues, out ParameterIdentifier missingParameter)
        {
            // Relies on the cached list; if it has never been built this loop throws.
            foreach (ParameterIdentifier identifier in this._presetParameterIdentifiers)
            {
                if (!presetParameterValues.ContainsKey(identifier))
                {
                    missingParameter = identifier;
                    return false;
                }
            }

            // The out value is only meaningful when the method returns false.
            missingParameter = default;
            return true;
        }

        // Validates that the provided parameter have all of the required parameters.
        private void ValidatePresetParameterValues(DigitalInstrumentValues presetParameterValues)
        {
            presetParameterValues.ThrowIfNull(nameof(presetParameterValues));
            if (!this.AreRequiredParametersPresent(presetParameterValues, out ParameterIdentifier missingParameter))
            {
                throw new System.InvalidOperationException($"{nameof(presetParameterValues)} does not contain all of the required parameters. " +
                    $"It is missing the parameter {missingParameter.Name} from the context {missingParameter.Context}.");
            }
        }
    }
}
