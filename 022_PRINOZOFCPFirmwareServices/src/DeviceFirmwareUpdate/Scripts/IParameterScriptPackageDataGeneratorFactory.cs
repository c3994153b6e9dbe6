/*
 * Builds a script package data generator from a migration parameter set source, parameter access,
 * the target firmware version, update data, an element factory, the source device's AFS directory,
 * and the source and target firmware metadata.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface IParameterScriptPackageDataGeneratorFactory
    {
        /// <summary>
        /// The AFS directory maps an integer key to the file type ids under it; the preservation
        /// set and the configuration are optional and default to null.
        /// </summary>
        IParameterScriptPackageDataGenerator GetParameterScriptPackageDataGenerator(IGetMigrationParameterSet migrationParameterSet,
            IDigitalParameterAccess digitalParameterAccess,
            FirmwareVersion targetFirmwareVersion,
            IProductUpdateDataProvider updateDataProvider,
            IParameterScriptElementFactory scriptElementFactory,
            IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> sourceDeviceAfsDirectory,
            ILogicalParameterDefinitionAndInstantiation sourceFirmwareMetadata,
            ILogicalParameterDefinitionAndInstantiation targetFirmwareMetadata,
            ILogicalEntityPreservationSet preservationSet = null,
            DeviceFirmwareUpdateConfiguration optionalConfiguration = null);
    }
}
