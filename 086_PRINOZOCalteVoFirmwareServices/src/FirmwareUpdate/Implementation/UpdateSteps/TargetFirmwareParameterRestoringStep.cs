/*
 * Writes parameter values onto the device once the target firmware is in place, handling
 * parameters in the EEPROM_LizardBrain virtual block separately from the rest of the target's
 * non-volatile parameters. For parameters outside that block it first writes the backed-up values,
 * then parameter-set defaults for those the source firmware lacked or the backup step lists, and
 * commits. It then runs the optional activation and image-loading steps, writes the block's image
 * data from the update state, and writes defaults for the block's parameters. Finally it
 * optionally restores the original memory blocks and the block's backed-up values, then commits
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class TargetFirmwareParameterRestoringStep : ParameterRestoringStep
    {
        /// <summary>
        /// Name of the virtual memory block whose parameters are handled after the activation and
        /// image steps rather than with the rest.
        /// </summary>
        private static readonly ParameterIdentifier LizardBrainVirtualBlock = "EEPROM_LizardBrain";
        private readonly bool _isFailureRecoverySupported;
        /// <summary>
        /// When set, ExecuteStepAsync also writes back the backup's memory blocks and the backed-up
        /// lizard-brain parameter values at the end.
        /// </summary>
        private readonly bool _restoreOriginalParameterValues;
        private readonly IElectroAcousticModelCreatingStep _electroAcousticModelCreatingStep;
        [NeedsDependency] private readonly ICategorizedLogger _logger;

        [NeedsDependency(Required = false)] private readonly IDeviceBackupStep _backupStep;
        [SubMembersNeedDependencies] private readonly IFirmwareUpdateStep _firmwareActivationStep;
        [SubMembersNeedDependencies] private readonly IFirmwareUpdateStep _loadOverwritableApplicationParametersImageStep;
        [NeedsDependency] private readonly IParameterSetValueProvider _parameterValueProvider;

        public TargetFirmwareParameterRestoringStep(bool isFailureRecoverySupported, bool restoreOriginalParameterValues, IElectroAcousticModelCreatingStep electroAcousticModelCreatingStep, IFirmwareUpdateStep firmwareActivationSteps = null, IFirmwareUpdateStep loadOverwritableApplicaitonParametersImageStep = null)
        {
            _firmwareActivationStep = firmwareActivationSteps;
            _loadOverwritableApplicationParametersImageStep = loadOverwritableApplicaitonParametersImageStep;
            _isFailureRecoverySupported = isFailureRecoverySupported;
            _restoreOriginalParameterValues = restoreOriginalParameterValues;
            _electroAcousticModelCreatingStep = electroAcousticModelCreatingStep.ThrowIfNull(nameof(electroAcousticModelCreatingStep));
        }

        public override bool CanBeSkippedOnRecovery { get; } = true;

        public override FirmwareUpdateProgress? Progress => FirmwareUpdateProgress.ListenManualSequence;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            // Created first, since every later read and write goes through
            // updateState.TargetParameterAccess.
            updateState.CreateTargetParameterAccess();
            var deviceBackup = updateState.DeviceBackup;
            var sourceParameterAccess = updateState.SourceParameterAccess;
            var targetParameterAccess = updateState.TargetParameterAccess;
            var targetConfigurationVersion = updateState.TargetConfigurationVersion;
            var overwritableFirmwareParameterIdentifiers = targetParameterAccess.NonVolatileParameters;
            // Stays empty when failure recovery is off or the target has no such block. In that
            // case the Except below keeps every non-volatile parameter and the second default pass
            // finds nothing.
            ICollection<ParameterIdentifier> targetFirmwareParametersOverwrittenByLizardBrain = new List<ParameterIdentifier>();
            if (_isFailureRecoverySupported && targetParameterAccess.Contains(LizardBrainVirtualBlock))
            {
                targetFirmwareParametersOverwrittenByLizardBrain = targetParameterAccess.ParametersForMemoryBlocks(new List<ParameterIdentifier> { LizardBrainVirtualBlock }).AsCollection();
                _logger.Debug($"Found {targetFirmwareParametersOverwrittenByLizardBrain.Count} parameters overwritten by lizard brain.");
            }

            // For non-volatile {A, B, C} with C in the block, this leaves {A, B}.
            var outsideLizardBrainParametersIdentifiers = overwritableFirmwareParameterIdentifiers.Except(targetFirmwareParametersOverwrittenByLizardBrain);
            _logger.Debug($"Found {outsideLizardBrainParametersIdentifiers.Count()} parameters outsize of lizard brain area.");

            // Keeps only backed-up values whose parameter is one of the outside-block identifiers.
            var deviceBackupPreservedInOverwrittenParameters = deviceBackup.Intersect(outsideLizardBrainParametersIdentifiers);

            ResolveMismatchedParameterElements(deviceBackupPreservedInOverwrittenParameters, targetParameterAccess);
            _logger.Info($"Restoring the {deviceBackupPreservedInOverwrittenParameters.Count()} original firmware parameter values");
            targetParameterAccess.WriteValues(deviceBackupPreservedInOverwrittenParameters, MirroredParameterOption.None);

            // Read from the backup step against the target access; this list feeds both default
            // passes.
            var backupWithSetIgnoreApplied = _backupStep.GetParametersFromIgnoredBlocksRequiringParameterSetValues(targetParameterAccess);
            IEnumerable<ParameterIdentifier> sourceFirmwareParameters = sourceParameterAccess.NonVolatileParameters;
            // Outside-block parameters that are not non-volatile in the source firmware, meaning
            // those new in the target.
            IEnumerable<ParameterIdentifier> outsideLizardBrainParametersToConsider = outsideLizardBrainParametersIdentifiers.Except(sourceFirmwareParameters);
            // Example: outside-block {A, B, D}, source {A, B} and backup-step list {B, X} give new
            // {D} and union {B, X, D}, so the intersection is {B, D}; X is dropped because it is
            // not an outside-block parameter.
            var parametersNeedingParameterSetDefaults = outsideLizardBrainParametersIdentifiers.Intersect(backupWithSetIgnoreApplied.Union(outsideLizardBrainParametersToConsider));

            // Stored on the update state so later readers of the state use the same provider as
            // this step.
            updateState.ParameterSetValueProvider = _parameterValueProvider;
            // Fetched once and reused for both default passes.
            var targetElectroAcousticModel = await _electroAcousticModelCreatingStep.GetTargetElectroAcousticModelAsync().ConfigureAwait(false);

            _logger.Debug(LogParametersNeedingDefaults(parametersNeedingParameterSetDefaults, "non-lizard brain area"));
            //write target parameter set defaults
            WriteParameterDefaults(parametersNeedingParameterSetDefaults, targetParameterAccess, targetConfigurationVersion, _parameterValueProvider, targetElectroAcousticModel);
            _logger.Info("Finished updating target DPA with restored firmware values and valid defaults to the non-lizard brain area. Now committing results to the aid.");
            // Commits the restored and default values before the activation and image steps run.
            await targetParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            // Both follow-up steps run only when passed to the constructor, and both receive the
            // same update state.
            if (_firmwareActivationStep is not null)
            {
                _logger.Info("Executing firmware activation step...");
                await _firmwareActivationStep.ExecuteStepAsync(updateState).ConfigureAwait(false);
            }

            if (_loadOverwritableApplicationParametersImageStep != null)
            {
                Logger.Info("Executing load overwritable application image step");
                await _loadOverwritableApplicationParametersImageStep.ExecuteStepAsync(updateState).ConfigureAwait(false);
            }

            // Null means there is no image data for the block, and nothing is written to the
            // EEPROM buffer.
            var targetParameterData = updateState.TargetImageDataOverwrittenByLizardBrain;
            if (targetParameterData != null)
            {
                _logger.Info("Populating memory area occupied by lizard brain with defaults from the firmware image.");
                targetParameterAccess.BufferManager.WriteBufferSegments(MemoryIdentifier.Eeprom.Name, targetParameterData);
            }

            // Reuses the two variables for the lizard-brain block: its parameters missing from the
            // source, then those also in the backup-step list. This pass comes after the image
            // segments are written, so those segments do not replace these defaults.
            outsideLizardBrainParametersToConsider = targetFirmwareParametersOverwrittenByLizardBrain.Except(sourceFirmwareParameters).ToArray();
            parametersNeedingParameterSetDefaults = targetFirmwareParametersOverwrittenByLizardBrain.Intersect(backupWithSetIgnoreApplied.Union(outsideLizardBrainParametersToConsider));

            _logger.Debug(LogParametersNeedingDefaults(parametersNeedingParameterSetDefaults, "lizard brain area"));
            WriteParameterDefaults(parametersNeedingParameterSetDefaults, targetParameterAccess, targetConfigurationVersion, _parameterValueProvider, targetElectroAcousticModel);

            if (_restoreOriginalParameterValues)
            {
                // Backed-up values for the blocks the backup step names for the source access are
                // written as whole memory blocks.
                var blocksToWrite = _backupStep.GetBlocksToRestore(sourceParameterAccess);
                _logger.Info($"Restoring the {blocksToWrite.Count} EEPROM memory block(s) that were modified during the update.");
                var blocksToWriteValues = deviceBackup.Intersect(blocksToWrite);
                targetParameterAccess.WriteMemoryBlocks(blocksToWriteValues, MirroredParameterOption.DoNotApply);

                // Only backed-up values for lizard-brain parameters that are still non-volatile in
                // the target are written.
                var valuesToWrite = deviceBackup.Intersect(targetFirmwareParametersOverwrittenByLizardBrain).Intersect(targetParameterAccess.NonVolatileParameters);

                ResolveMismatchedParameterElements(valuesToWrite, targetParameterAccess);
                _logger.Info($"Restoring original {valuesToWrite.Count()} firmware parameter values that were overwritten by lizard brain.");
                targetParameterAccess.WriteValues(valuesToWrite, MirroredParameterOption.None);
            }

            _logger.Debug("Committing writes for TargetFirmwareParameterRestoringStep");
            // Second commit, sending the image data, block defaults and any restored values
            // written since the first commit.
            await targetParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing for an empty set. Otherwise it asks the provider for values matching the
        /// configuration version and electro-acoustic model and writes them without committing,
        /// leaving the commit to the caller.
        /// </summary>
        private void WriteParameterDefaults(IEnumerable<ParameterIdentifier> parameters, IDigitalParameterAccess parameterAccess, PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion configurationVersion, IParameterSetValueProvider parameterSetValueProvider, IElectroAcousticModel targetElectroAcousticModel)
        {
            if (parameters.Any())
            {
                _logger.Info($"Assigning values from {nameof(IParameterSetValueProvider)} to {parameters.Count()} new parameters");
                var values = parameterSetValueProvider.GetDigitalParameterSetValues(parameters, configurationVersion,targetElectroAcousticModel,parameterAccess);
                parameterAccess.WriteValues(values, MirroredParameterOption.None);
            }
        }

        /// <summary>
        /// Builds the debug text: a header with the count followed by one tab-indented name per
        /// line, or a single line when the set is empty.
        /// </summary>
        private static string LogParametersNeedingDefaults(IEnumerable<ParameterIdentifier> parameterIdentifiers, string areaParametersAreFound)
        {
            var logString = new StringBuilder();
            var identifierCount = parameterIdentifiers.Count();
            if (identifierCount > 0)
            {
                logString.AppendLine($"Writing default values for {identifierCount} parameters in {areaParametersAreFound} :");
                foreach (var parameterIdentifier in parameterIdentifiers)
                {
                    logString.AppendLine($"\t{parameterIdentifier.Name}");
                }
            }
            else
            {
                logString.AppendLine($"No parameters found needing parameter set defaults in {areaParametersAreFound}.");
            }

            return logString.ToString();
        }
    }
}
