using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Implementation of <see cref="IFirmwareUpdateStep"/> that removes overlapping image ranges from the collected firmware images.
    /// </summary>
    public class OverlappingRangeRemovingStep : FirmwareUpdateStepBase
    {
        private static readonly ParameterIdentifier BootAddressParameter = "Boot Address";
        private static readonly ParameterIdentifier LizardBrainVirtualBlock = "EEPROM_LizardBrain";

        private readonly Func<Task<IObjectFile>> _targetFirmwareImageFactory;

        [NeedsDependency]
        private readonly IBootAddressProvider _bootAddressProvider;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlappingRangeRemovingStep"/> class.
        /// </summary>
        /// <param name="targetFirmwareImageFactory">A factory to create the target firmware image.</param>
        public OverlappingRangeRemovingStep(Func<Task<IObjectFile>> targetFirmwareImageFactory)
        {
            _targetFirmwareImageFactory = targetFirmwareImageFactory.ThrowIfNull(nameof(targetFirmwareImageFactory));
        }

        /// <inheritdoc/>
        public override bool CanBeSkippedOnRecovery { get; } = true;

        /// <inheritdoc/>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            // The boot address range is derived from the parameter's maximum value, so a missing
            // maximum cannot be worked around.
            if (!updateState.SourceParameterAccess.TryGetMaxValue<int>(BootAddressParameter, out var bootAddressMaxValue))
            {
                throw new InvalidOperationException("Could not read the maximum value of the boot address parameter.");
            }

            var bootAddressRange = BootAddressFirmwareMetadataProvider.BootAddressRange(bootAddressMaxValue);

            // Remove the boot address range from the image, and report the new boot address.
            var targetFirmwareImage = await _targetFirmwareImageFactory.Invoke().ConfigureAwait(false);
            // Removes the boot address range from the image so it is not written with the image;
            // the value read from it is kept instead.
            var newBootAddress = targetFirmwareImage.RemoveBootAddress(bootAddressRange);

            // Shared through the provider so other steps can use the image's boot address.
            _bootAddressProvider.BootAddress = newBootAddress;

            // Collect and save the parts from the target EEPROM that will be overwritten by the lizard brain.
            _logger.Debug("Saving parts of target that will be overwritten by the lizard brain");

            // Addresses are taken in bytes, matching the byte-unit range built below.
            var lizardBrainEepromSize = updateState.SourceParameterAccess.GetMemoryBlockByteSize(LizardBrainVirtualBlock, false);
            var lizardBrainEepromAddress = updateState.SourceParameterAccess.GetMemoryBlockByteAddress(LizardBrainVirtualBlock, false);
            var lizardBrainAddressRangeInEeprom = new AddressRange(lizardBrainEepromAddress, lizardBrainEepromSize, AddressUnit.Byte);
            // These EEPROM bytes are cut out of the image and stored in the state so the lizard
            // brain area is not overwritten during the write.
            updateState.TargetImageDataOverwrittenByLizardBrain = targetFirmwareImage.RemoveAddressRanges(MemoryIdentifier.Eeprom, new[] { lizardBrainAddressRangeInEeprom });
        }
    }
}
