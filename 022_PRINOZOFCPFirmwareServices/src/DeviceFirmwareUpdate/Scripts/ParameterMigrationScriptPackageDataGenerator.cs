/*
 * Builds the data package for a parameter migration script used in a device firmware update. The
 * constructor stores its collaborators and precomputes a sorted list of the source firmware's
 * non-persistent context names. GetParameterScriptPackageDataAsync then reads the source device's
 * parameters outside those contexts and resolves the parameter set style. It fetches the target
 * defaults for that style, derives the migration parameter set and passes its parts to the script
 * element generator. Each step feeds the next, so their order is fixed.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    [ExcludeFromCodeCoverage]
    public class ParameterMigrationScriptPackageDataGenerator : IParameterScriptPackageDataGenerator
    {
        private readonly IGetMigrationParameterSet _getMigrationParameterSet;
        private readonly IDeviceFirmwareUpdateMigrationScriptGenerator _migrationScriptElementGenerator;
        private readonly IDigitalParameterAccess _digitalParameterAccess;
        private readonly List<String> _volatileSourceContextListSorted;
        private readonly IProductUpdateDataProvider _productUpdateDataProvider;
        private readonly FirmwareVersion _targetFirmwareVersion;
        private readonly ILogicalFirmwareMetadata _targetFirmwareMetadata;
        private readonly ILogicalFirmwareMetadata _sourceFirmwareMetadata;
        private readonly ILogicalEntityPreservationSet _logicalEntityPreservationSet;
        private readonly ICategorizedLogger _log;
        private readonly string? _scriptLogDirectory;
        private readonly string? _scriptLogPrefix;
        private readonly IDirectoryService? _directoryService;

        /// <summary>
        /// The last four parameters are optional; every other argument goes through ThrowIfNull
        /// before it is stored.
        /// </summary>
        public ParameterMigrationScriptPackageDataGenerator(
            IGetMigrationParameterSet getMigrationParameterSet,
            IDeviceFirmwareUpdateMigrationScriptGenerator scriptGenerator,
            IDigitalParameterAccess digitalParameterAccess,
            ILogicalFirmwareMetadata sourceMetadata,
            ILogicalFirmwareMetadata targetMetadata,
            FirmwareVersion targetFirmwareVersion,
            IProductUpdateDataProvider updateDataProvider,
            ICategorizedLogger log,
            ILogicalEntityPreservationSet? optionalPreservationSet = null,
            string? scriptLogDirectory = null,
            string? scriptLogPrefix = null,
            IDirectoryService? directoryService = null)
        {
            _getMigrationParameterSet = getMigrationParameterSet.ThrowIfNull(nameof(getMigrationParameterSet));
            _migrationScriptElementGenerator = scriptGenerator.ThrowIfNull(nameof(scriptGenerator));
            _digitalParameterAccess = digitalParameterAccess.ThrowIfNull(nameof(digitalParameterAccess));
            _targetFirmwareMetadata = targetMetadata.ThrowIfNull(nameof(targetMetadata));
            _sourceFirmwareMetadata = sourceMetadata.ThrowIfNull(nameof(sourceMetadata));
            _targetFirmwareVersion = targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));
            _productUpdateDataProvider = updateDataProvider.ThrowIfNull(nameof(updateDataProvider));
            _log = log.ThrowIfNull(nameof(log));
            // Falls back to a newly created preservation set, so the script generator is never
            // handed a null set.
            _logicalEntityPreservationSet = optionalPreservationSet ?? new LogicalEntityPreservationSet();
            _scriptLogDirectory = scriptLogDirectory;
            _scriptLogPrefix = scriptLogPrefix;
            _directoryService = directoryService;

            // Only contexts whose IsPersistent is false are collected, by name, from the source
            // firmware metadata rather than the target.
            _volatileSourceContextListSorted = 
                sourceMetadata.Contexts.Where(x=> !x.IsPersistent).Select(x=> x.Name).ToList();
            // The list must be sorted because membership is later tested with List.BinarySearch,
            // which gives unreliable results on unsorted data; Sort and BinarySearch both use the
            // default string comparer, so they agree.
            _volatileSourceContextListSorted.Sort();
        }

        public async Task<IParameterScriptPackage> GetParameterScriptPackageDataAsync(bool forceRefresh = false)
        {
            // Read only safe parameters from source device, i.e. avoid ISP for volatile values. This will mean those
            // volatile values will be mislabeled as "default" values into the data image.
            var safeParametersFromSourceDevice = _digitalParameterAccess.AvailableSimpleParameterNames.Where(x=>_volatileSourceContextListSorted.BinarySearch(x.Context) >= 0);
            
            // Only parameters whose context is not in the volatile list are read, because the
            // volatile ones are removed with Except.
            var sourceDeviceValues = await _digitalParameterAccess.ReadValuesAsync(_digitalParameterAccess.AvailableSimpleParameterNames.Except(safeParametersFromSourceDevice)).ConfigureAwait(false);
            
            // The style comes from the System context's ParameterSetStyle value among the values
            // just read, cast to string; it decides which target defaults are fetched.
            var parameterSetStyle = (string)sourceDeviceValues[new ParameterIdentifier(PRINOZO.Common.Parameters.ContextId.System.ToString(), nameof(PRINOZO.Common.Parameters.ParameterId.ParameterSetStyle))];

            // The migration parameter set may replace the source style for the target image; a
            // null or empty result keeps the source style, e.g. source style A with an empty
            // override stays A.
            var targetParameterSetStyle = _getMigrationParameterSet.GetTargetImageParameterSetStyleOverrideIfRequired(parameterSetStyle);
            if (!string.IsNullOrEmpty(targetParameterSetStyle))
            {
                parameterSetStyle = targetParameterSetStyle;
            }

            // Target defaults depend on both the target firmware version and the effective style,
            // so this call must come after the override step.
            var targetDigitalValues = await _productUpdateDataProvider.GetFirmwareDefaultDigitalInstrumentValuesAsync(
                _targetFirmwareVersion, parameterSetStyle, _targetFirmwareMetadata, _log).ConfigureAwait(false);
                        
            // No migration set can be built without target defaults, so a null result is logged
            // and raised as InvalidOperationException instead of continuing.
            if (targetDigitalValues == null)
            {
                _log.Error($"Could not retrieve firmware defaults for target version {_targetFirmwareVersion} and parameter set style {parameterSetStyle}.");
                throw new InvalidOperationException($"Could not retrieve firmware defaults for target version {_targetFirmwareVersion} and parameter set style {parameterSetStyle}.");
            }

            // Combines the source device values with the target defaults into the four sets the
            // script generator takes: source values, target baseline, target firmware defaults and
            // target overrides.
            var scriptParameters = _getMigrationParameterSet.GetDfuMigrationParameterSet(sourceDeviceValues, targetDigitalValues);

            var scriptElementList = await _migrationScriptElementGenerator.GetParameterScriptForTargetFirmwareUpdateAsync(
                scriptParameters.SourceDeviceValues,
                scriptParameters.TargetBaselineValues,
                scriptParameters.TargetFirmwareDefaults,
                _logicalEntityPreservationSet,
                scriptParameters.TargetValueOverrides).ConfigureAwait(false);
            return new ParameterScriptPackage(scriptElementList, scriptParameters, _log);
        }
    }
}
