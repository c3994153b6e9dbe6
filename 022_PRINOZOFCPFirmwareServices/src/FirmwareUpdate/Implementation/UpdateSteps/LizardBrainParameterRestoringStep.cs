/*
 * Restores the saved lizard brain parameter values onto the device and copies the MDA block from
 * the device backup into the source access when the source has a lizard brain MDA block. The
 * values normally come from the update state, where LizardBrainParameterSavingStep stored them. If
 * they are absent, they are rebuilt from DeviceBackup using that step's public parameter
 * selection. That step, or a backup, must therefore be in place before this one runs.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <inheritdoc/>
    public class LizardBrainParameterRestoringStep : ParameterRestoringStep
    {
        /// <summary>
        /// MdaBlock is only read from the device backup, while LizardBrainMdaBlock is only written
        /// on the source parameter access.
        /// </summary>
        private static readonly ParameterIdentifier MdaBlock = "EEPROM_MDA";
        private static readonly ParameterIdentifier LizardBrainMdaBlock = "EEPROM_LizardBrainMdaBlock";

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        private readonly IPreservedData _sassiPreservationData;

        /// <summary>
        /// Initializes a new instance of the <see cref="LizardBrainParameterRestoringStep"/> class.
        /// </summary>
        /// <param name="sassiPreservationData">
        /// SASSI preservation data used to determine replaceable aspects of the lizard brain.
        /// </param>
        public LizardBrainParameterRestoringStep(IPreservedData sassiPreservationData)
        {
            _sassiPreservationData = sassiPreservationData.ThrowIfNull(nameof(sassiPreservationData));
        }

        /// <inheritdoc/>
        public override bool CanBeSkippedOnRecovery { get; } = true;

        /// <inheritdoc/>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            DigitalInstrumentValues instrumentValuesToRestore;

            // With no saved values in the state, the backup is the only source. If it is also
            // missing, the step throws rather than write nothing.
            if (updateState.LizardBrainInstrumentValues == null)
            {
                if (updateState.DeviceBackup == null)
                {
                    const string errorMsg = "The device state is missing Lizard Brain instrument values."
                        + " Make sure that the Lizard Brain parameter saving step is run before this state.";
                    _logger.Debug(errorMsg);
                    throw new System.InvalidOperationException(errorMsg);
                }

                _logger.Debug("Recovering lizard brain values from backup.");
                // Reusing the saving step's selection keeps the restored set equal to what would
                // have been saved. That call also runs CreateLizardBrainParameterAccess, which
                // sets the LizardBrainParameterAccess used below.
                var parametersToSave = LizardBrainParameterSavingStep.GetParametersToCopyToLizardBrain(updateState, _sassiPreservationData);
                updateState.LizardBrainInstrumentValues = updateState.DeviceBackup.Intersect(parametersToSave);
            }

            instrumentValuesToRestore = updateState.LizardBrainInstrumentValues;

            // This base-class call runs before WriteValues, so the write receives the values as
            // they stand after it.
            ResolveMismatchedParameterElements(instrumentValuesToRestore, updateState.LizardBrainParameterAccess);

            _logger.Info("Committing lizard brain parameters to aid.");
            // WriteValues only stages the values; nothing reaches the device until
            // CommitWritesAsync completes.
            updateState.LizardBrainParameterAccess.WriteValues(instrumentValuesToRestore, MirroredParameterOption.Mirrored);
            await updateState.LizardBrainParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            // Only sources exposing LizardBrainMdaBlock take this path. The backup's MDA block is
            // written there as a raw memory block and committed separately on the source access.
            if (updateState.SourceParameterAccess.Contains(LizardBrainMdaBlock))
            {
                _logger.Debug("Handling special case for LizardBrainMdaBlock.");
                var blockValue = (EndiannessAwareByteArray)updateState.DeviceBackup[MdaBlock];
                DigitalInstrumentValues valueToRestore = new DigitalInstrumentValues { { LizardBrainMdaBlock, blockValue } };
                updateState.SourceParameterAccess.WriteMemoryBlocks(valueToRestore, MirroredParameterOption.Mirrored);
                await updateState.SourceParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }
    }
}
