/*
 * Adds preservation and migration elements to a parameter script package. SaveCompatibleAfsFiles
 * adds save-file-by-ID elements for the voice data, bond key and broadcast records files. Each is
 * added only when its compatibility flag is set and the source has a candidate file, and it is
 * skipped when an existing element already saves it.
 * SetBatteryStepSizeAndSaveManufacturingVariationId adds a save of the variation ID bits unless
 * the migration set covers that parameter. It also adds an update of BatteryLevelStepSize unless
 * an override exists. The constructor rejects an MDA major version below 1 and a null logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    internal class SharedAfsFileAndParameterMigration
    {
        /// <summary>
        /// Required for the variation ID save; without it, that method throws whenever the save is
        /// needed.
        /// </summary>
        private readonly bool _supportsSavingParameterArrayById;
        /// <summary>
        /// Only the value 1 lets the variation ID save go ahead; any higher value makes that method
        /// throw.
        /// </summary>
        private readonly int _highestSupportedMdaMajorVersionPossibleForSourceFirmware;
        private readonly ICategorizedLogger _logger;

        public SharedAfsFileAndParameterMigration(bool supportsSavingParameterArrayById, int highestSupportedMdaMajorVersionPossibleForSourceFirmware, ICategorizedLogger logger)
        {
            _supportsSavingParameterArrayById = supportsSavingParameterArrayById;
            _highestSupportedMdaMajorVersionPossibleForSourceFirmware = highestSupportedMdaMajorVersionPossibleForSourceFirmware.ThrowIfOutOfBounds(nameof(highestSupportedMdaMajorVersionPossibleForSourceFirmware), 1, int.MaxValue);
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <summary>
        /// Existing save-file elements are read once, before anything is added. The duplicate check
        /// in the helper therefore sees only elements present on entry, and it treats a null
        /// collection as having none.
        /// </summary>
        public void SaveCompatibleAfsFiles(IParameterScriptPackage package, IUpdatePathAfsCompatibility afsSourceTargetCompatibility)
        {
            package.TryGetScriptElementsByOpcode(DfuGetScriptOpcodes.DfuGetScriptOpcodeSaveFileById, out var allCopyFileScriptElements);

            AddSaveFileOpcodeIfCompatibilityCheckedAndNotAlreadyPresent(package, afsSourceTargetCompatibility, allCopyFileScriptElements, CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible);
            AddSaveFileOpcodeIfCompatibilityCheckedAndNotAlreadyPresent(package, afsSourceTargetCompatibility, allCopyFileScriptElements, CompatibilityResults.BondKeyFile);
            AddSaveFileOpcodeIfCompatibilityCheckedAndNotAlreadyPresent(package, afsSourceTargetCompatibility, allCopyFileScriptElements, CompatibilityResults.BroadcastIsochronousStreamRecordsFile);
        }

        public void SetBatteryStepSizeAndSaveManufacturingVariationId(IParameterScriptPackage parameterScriptData)
        {
            // A missing migration set or missing collections make the null-conditional result
            // differ from true, so the save is added in those cases as well.
            if (parameterScriptData.MigrationParameterSetIfAvailable?.TargetBaselineValues?.Contains(Mda.ManufacturingVariationPackageId) != true &&
                parameterScriptData.MigrationParameterSetIfAvailable?.TargetValueOverrides?.Contains(Mda.ManufacturingVariationPackageId) != true)
            {
                // Both capability checks throw only when the save is actually needed, never when
                // the migration set already handles the variation ID.
                if (!_supportsSavingParameterArrayById)
                {
                    _logger.Error("The source and target firmware did not have a script capability bit in common for saving a range of elements in the MDA by ID, contact a PRINOZO developer.");
                    throw new InvalidOperationException("The source and target firmware did not have a script capability bit in common for saving a range of elements in the MDA by ID, contact a PRINOZO developer.");
                }

                if (_highestSupportedMdaMajorVersionPossibleForSourceFirmware != 1)
                {
                    _logger.Error("The MDA Major version has been increased at some point, the code to migrate the Variation ID for unbranded devices needs to be reviewed by a developer.");
                    throw new InvalidOperationException("The MDA Major version has been increased at some point, the code to migrate the Variation ID for unbranded devices needs to be reviewed by a developer.");
                }

                // We know the alternative would always have minor version 1, so no need to take devices on MDA Minor version 2 into account.
                // The variation ID is a range of the MDA's bits, one bit an element.
                var (variationIdBitIndex, variationIdBitCount) = PiccoloMdaElementBitRange.Of(nameof(Mda.ManufacturingVariationPackageId));
                // The bit index and count computed above pick out the variation ID slice within
                // the MDA parameter array.
                var variationIdSaveElement = new SaveParameterArrayByIdScriptElement(
                    (int)Centaurus.MfgDataSet,
                    (int)Centaurus.MfgSetId,
                    (int)DfuMdaParId.Variation_Id,
                    _logger,
                    variationIdBitIndex,
                    variationIdBitCount,
                    1);

                parameterScriptData.AddScriptElement(variationIdSaveElement);
            }

            // The update is added unless an override keyed on context "System" and name
            // "BatteryLevelStepSize" exists. A null set or null overrides also lead to the add.
            if (parameterScriptData.MigrationParameterSetIfAvailable?.TargetValueOverrides?.Any(x => x.Key.Context == "System"
                                                                                                     && x.Key.Name == "BatteryLevelStepSize") != true)
            {
                var scriptElement = new UpdateParameterByIdScriptElement(
                    (int)DfuAddressingV1.DfuLogicalParameterSet,
                    (int)DfuParSet.DfuParSetDigital,
                    (int)DfuDigParId.BatteryLevelStepSize,
                    true, //This value will always be negative
                    0,
                    7,
                    10,
                    _logger);

                parameterScriptData.AddScriptElement(scriptElement);
            }
        }

        /// <summary>
        /// Maps each supported compatibility flag to a candidate file type; any other flag returns
        /// without adding anything. A file counts as already saved only when one element matches
        /// both its file type and its file ID. For example, an element for the right type but a
        /// different ID does not block the add.
        /// </summary>
        private static void AddSaveFileOpcodeIfCompatibilityCheckedAndNotAlreadyPresent(IParameterScriptPackage parameterScriptData, IUpdatePathAfsCompatibility afsCompatibility, IReadOnlyCollection<IParameterScriptElement> allCopyFileScriptElements, CompatibilityResults requiredCompatibility)
        {
            var candidateFileType = PreservableFileCandidates.None;
            switch (requiredCompatibility)
            {
                case CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible:
                    candidateFileType = PreservableFileCandidates.VoiceDataFile;
                    break;
                case CompatibilityResults.BondKeyFile:
                    candidateFileType = PreservableFileCandidates.BondKeyFile;
                    break;
                case CompatibilityResults.BroadcastIsochronousStreamRecordsFile:
                    candidateFileType = PreservableFileCandidates.BroadcastRecordsFile;
                    break;
                default:
                    return;
            }

            if (afsCompatibility.AfsCompatibilityResults.HasFlag(requiredCompatibility)
                && afsCompatibility.TryGetSourcePreservationCandidateFileIdAndType(candidateFileType, out var fileIds))
            {
                //There might already be a copy file element with valid source file ids added by the parameter script generator. Only add them when they don't already exist.
                if (allCopyFileScriptElements?.Any(x =>
                        x is IHasFileTypeId hasFileTypeId &&
                        hasFileTypeId.FileTypeId == fileIds.fileType &&
                        x is IParameterScriptByIdElement paramerterScriptElement &&
                        paramerterScriptElement.ContextOrFileId == fileIds.fileId) != true)
                {
                    parameterScriptData.AddScriptElement(new SaveFileByIdScriptElement(fileIds.fileId, fileIds.fileType));
                }
            }
        }
    }
}
