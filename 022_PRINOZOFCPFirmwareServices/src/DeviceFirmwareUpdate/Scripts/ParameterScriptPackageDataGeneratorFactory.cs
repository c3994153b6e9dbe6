using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Collections.Generic;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
  /// <summary>
  /// Factory class to get a parameter script package data generator
  /// </summary>
  public class ParameterScriptPackageDataGeneratorFactory : IParameterScriptPackageDataGeneratorFactory
  {
    /// <summary>
    /// Without a logger the "DFU" category of the common logger is used, and without a directory
    /// service DirectoryService.Common is used.
    /// </summary>
    public ParameterScriptPackageDataGeneratorFactory(ICategorizedLogger log = null, IDirectoryService directoryService = null)
    {
      _log = log ?? Logger.Common().BindCategory("DFU");
      _directoryService = directoryService ?? DirectoryService.Common;
    }

    /// <summary>
    /// Gets a new ParameterScriptPackageDataGenerator
    /// </summary>
    /// <param name="migrationParameterSet">To retrieve parameter values for migration.</param>
    /// <param name="digitalParameterAccess">To read and write digital parameters.</param>
    /// <param name="targetFirmwareVersion">The firmware version of the target firmware.</param>
    /// <param name="updateDataProvider">To get access to binary update data (like target image script).</param>
    /// <param name="scriptElementFactory">An element factory to generate the script.</param>
    /// <param name="sourceDeviceAfsDirectory">The source device's AFS directory.</param>
    /// <param name="sourceFirmwareMetadata">The MSL definitions for the source device's firmware.</param>
    /// <param name="targetFirmwareMetadata">The MSL definitions for the target device's firmware.</param>
    /// <param name="preservationSet">If not null, specifies the logical entities should be preserved during firmware migration.</param>
    /// <param name="optionalConfiguration">If not null, specifies optional configuration values.</param>
    /// <returns>An instance of IParameterScriptPackageDataGenerator.</returns>
    public IParameterScriptPackageDataGenerator GetParameterScriptPackageDataGenerator(
      IGetMigrationParameterSet migrationParameterSet,
      IDigitalParameterAccess digitalParameterAccess,
      FirmwareVersion targetFirmwareVersion,
      IProductUpdateDataProvider updateDataProvider,
      IParameterScriptElementFactory scriptElementFactory,
      IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> sourceDeviceAfsDirectory,
      ILogicalParameterDefinitionAndInstantiation sourceFirmwareMetadata,
      ILogicalParameterDefinitionAndInstantiation targetFirmwareMetadata,
      ILogicalEntityPreservationSet preservationSet = null,
      DeviceFirmwareUpdateConfiguration optionalConfiguration = null)
    {
      // The inner generator handles parameters whose interface changed between source and target
      // metadata, and is given the identifiers that are new in the target definition. No filter
      // overrides or regeneration subset are passed, so it works across all changed parameters.
      var parameterMigrationScriptPackageDataGenerator = new LogicalParameterInterfaceDifferenceMigrationScriptGenerator(
        sourceFirmwareMetadata,
        targetFirmwareMetadata,
        targetFirmwareVersion,
        scriptElementFactory,
        MigrationHelpers.GetNewParameterIdentifiersInTargetFirmware(sourceFirmwareMetadata.Definition, targetFirmwareMetadata.Definition),
        sourceDeviceAfsDirectory,
        _log,
        scriptLogDirectory: optionalConfiguration?.ParameterScriptLogFileDirectory,
        scriptLogPrefix: optionalConfiguration?.ParameterScriptLogPrefix,
        directoryService: _directoryService);

      // The outer generator wraps the inner one and supplies the values from
      // migrationParameterSet, digital access and update data. Both share the same logger,
      // directory service and optional log location, so their logs end up together.
      return new ParameterMigrationScriptPackageDataGenerator(
        migrationParameterSet,
        parameterMigrationScriptPackageDataGenerator,
        digitalParameterAccess,
        sourceFirmwareMetadata.Definition,
        targetFirmwareMetadata.Definition,
        targetFirmwareVersion,
        updateDataProvider,
        _log,
        preservationSet,
        scriptLogDirectory: optionalConfiguration?.ParameterScriptLogFileDirectory,
        scriptLogPrefix: optionalConfiguration?.ParameterScriptLogPrefix,
        directoryService: _directoryService);
    }

    private readonly IDirectoryService _directoryService;
    private readonly ICategorizedLogger _log;
  }
}
