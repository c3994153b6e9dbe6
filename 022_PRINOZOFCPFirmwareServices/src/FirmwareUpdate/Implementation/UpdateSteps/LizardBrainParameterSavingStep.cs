using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Implementation of <see cref="IFirmwareUpdateStep"/> that saves all non-volatile parameters in
    /// a secondary lizard brain to be informed back as the first step after the device reboot.
    /// </summary>
    public class LizardBrainParameterSavingStep : FirmwareUpdateStepBase
    {
        [NeedsDependency]
        private readonly Common.Logging.ICategorizedLogger _logger;
        private readonly bool _requiresAdcThreshCalculation;
        private readonly IPreservedData _sassiPreseverationData;

        /// <summary>
        /// Initializes a new instance of the <see cref="LizardBrainParameterSavingStep"/> class.
        /// </summary>
        /// <param name="sassiPreservationData">
        /// SASSI preservation data used to determine replaceable aspects of the lizard brain.
        /// </param>
        /// <param name="requiresAdcThreshCalculation">Set to true to force ADC threshold calculation.</param>
        public LizardBrainParameterSavingStep(IPreservedData sassiPreservationData, bool requiresAdcThreshCalculation = false)
        {
            _requiresAdcThreshCalculation = requiresAdcThreshCalculation;
            _sassiPreseverationData = sassiPreservationData.ThrowIfNull(nameof(sassiPreservationData));
        }

        /// <inheritdoc/>
        public override bool CanBeSkippedOnRecovery { get; } = true;

        /// <inheritdoc/>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            var sourceParameterAccess = updateState.SourceParameterAccess;

            // Also creates the lizard brain parameter access on the state as a side effect, which
            // the restoring step later relies on.
            var parametersToReadFromSource = GetParametersToCopyToLizardBrain(updateState, _sassiPreseverationData);
            var newLizardBrainValues = await sourceParameterAccess.ReadValuesAsync(
                parametersToReadFromSource).ConfigureAwait(false);

            if (_requiresAdcThreshCalculation)
            {
                _logger.Debug("Updating ADC Threshold...");
                var adcParam = new Common.ComponentFramework.Data.ParameterIdentifier("WI_AdcRssiThresh");
                var adcThresh = await sourceParameterAccess.ReadValueAsync<byte>(adcParam).ConfigureAwait(false);
                // The threshold written is two less than the source value, for example 40 becomes
                // 38. A source value below 2 gives a negative result.
                newLizardBrainValues["WI_REG_ADC_THRESH_RSSI_Non_Streaming"] = adcThresh - 2;
            }

            // Stored in the state so the restoring step can write the same values after the
            // reboot.
            updateState.LizardBrainInstrumentValues = newLizardBrainValues;
        }

        /// <summary>
        /// Gets the parameters that should be copied to the Lizard Brain.
        /// </summary>
        /// <param name="updateState">Update state containing all necessary information.</param>
        /// <param name="sassiPreservationData">SASSI preservation data used to determine replaceable aspects of the lizard brain.</param>
        /// <returns>An enumerable of parameter identifiers that should be copied to the Lizard Brain.</returns>
        public static IEnumerable<Common.ComponentFramework.Data.ParameterIdentifier> GetParametersToCopyToLizardBrain(
            IFirmwareUpdateState updateState,
            IPreservedData sassiPreservationData)
        {
            updateState.ThrowIfNull(nameof(updateState));
            sassiPreservationData.ThrowIfNull(nameof(sassiPreservationData));

            var sourceParameterAccess = updateState.SourceParameterAccess;
            // Must run before reading LizardBrainParameterAccess, which is used immediately below.
            updateState.CreateLizardBrainParameterAccess();
            var lizardBrainParameterAccess = updateState.LizardBrainParameterAccess;

            // Excluded blocks are the SASSI-excluded blocks plus every block in the Bluetooth Low
            // Energy NVR bank, restricted to blocks the source actually has.
            var blocksToExclude = sassiPreservationData.ExcludedMemoryBlocks
                .Select(b => b.ParameterIdentifier)
                .Union(sourceParameterAccess.GetMemoryBlocksContainedInMemoryBank(MemoryIdentifier.BluetoothLowEnergyNvr))
                .Intersect(sourceParameterAccess.AvailableMemoryBlocks);

            // Nested blocks inside each excluded block are excluded as well, one level deep.
            blocksToExclude = blocksToExclude.Union(blocksToExclude.SelectMany(b => sourceParameterAccess.GetMemoryBlocksContainedIn(b)));

            // Result: non-volatile source parameters outside the excluded blocks that also exist
            // as simple parameters in the lizard brain.
            return lizardBrainParameterAccess.AvailableSimpleParameterNames
                .Intersect(sourceParameterAccess.NonVolatileParameters.Except(sourceParameterAccess.ParametersForMemoryBlocks(blocksToExclude)));
        }
    }
}
