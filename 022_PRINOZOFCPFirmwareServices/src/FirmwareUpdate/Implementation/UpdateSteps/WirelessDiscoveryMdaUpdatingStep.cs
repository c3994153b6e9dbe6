/*
 * Firmware update step that shifts the CM3 entries of the wireless discovery address list from one
 * Bluetooth image to the other. It finds the originally active image, derives the fixed distance
 * between mirrored Bluetooth blocks and the address range they span, and moves each pointer by
 * that distance when the result stays in range. The list is then written to the target parameters
 * and committed only when the step was created with commitWrites.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    ///     Updates the pointers in EEPROM_WirelessDiscoveryMDA according to the images active after the firmware update.
    /// </summary>
    /// <remarks>
    ///     This step copies the devices current Bluetooth pointers into a new instance of the device representation and thereby
    ///     changes the devices requirements to use the given firmware update images.
    /// </remarks>
    public class WirelessDiscoveryMdaUpdatingStep : FirmwareUpdateStepBase
    {
        private static readonly ParameterIdentifier Cm3EntryCount = (ParameterIdentifier)"CM3EntryCount";
        private static readonly ParameterIdentifier EzairoEntryCount = (ParameterIdentifier)"EzairoEntryCount";
        private static readonly ParameterIdentifier DiscoveryAddress = (ParameterIdentifier)"DiscoveryDataAddress";
        /// <summary>
        /// When false, the values are written but not committed, and the step cannot be skipped on
        /// recovery.
        /// </summary>
        private readonly bool _commitWrites;

        [NeedsDependency]
#pragma warning disable 649
        // ReSharper disable once UnassignedReadonlyField
        private readonly ICategorizedLogger _logger;
#pragma warning restore 649

        public WirelessDiscoveryMdaUpdatingStep(bool commitWrites)
        {
            _commitWrites = commitWrites;
        }

        public override bool CanBeSkippedOnRecovery => _commitWrites;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            _logger.Info("Updating Bluetooth pointers in the EEPROM_WirelessDiscoveryMDA block.");

            var targetParameterAccess = updateState.TargetParameterAccess;
            var activeImageParameter = targetParameterAccess.GetActiveBluetoothImageParameter();

            int originalActiveBluetoothImage;
            // A value in the device backup takes precedence over reading the device. This way a
            // recovery run shifts pointers from the same original image as the first attempt.
            if (updateState.DeviceBackup != null && updateState.DeviceBackup.ContainsKey(activeImageParameter))
            {
                _logger.Debug("Device backup contains Bluetooth image. This is typical if recovering from a failed update.");
                originalActiveBluetoothImage = Convert.ToInt32(updateState.DeviceBackup[activeImageParameter], CultureInfo.InvariantCulture);
            }
            else
            {
                _logger.Debug("Reading active Bluetooth image...");
                originalActiveBluetoothImage = await targetParameterAccess.ReadValueAsync<int>(activeImageParameter, true, true).ConfigureAwait(false);
            }
            int? bluetoothImageOffset = null;
            var minBluetoothBlockAddress = int.MaxValue;

            // Every mirrored pair must be the same distance apart: the first pair sets that
            // distance, and each later pair is checked against it. The lowest address across both
            // images becomes the start of the Bluetooth area.
            foreach (var blockPair in targetParameterAccess.DualImageBlockRelationships)
            {
                var blockFromActiveImage = targetParameterAccess.GetMemoryBlockByteAddress(blockPair.Key, false);
                var blockFromOtherImage = targetParameterAccess.GetMemoryBlockByteAddress(blockPair.Value, false);
                if (bluetoothImageOffset.HasValue && Math.Abs(blockFromActiveImage - blockFromOtherImage) != bluetoothImageOffset.Value)
                    throw new InvalidOperationException("Inconsistent offset between mirrored Bluetooth blocks. This should never happen since we check for this when creating ParameterDefinitionStorage.");

                if (!bluetoothImageOffset.HasValue)
                    bluetoothImageOffset = Math.Abs(blockFromActiveImage - blockFromOtherImage);

                var minAddress = Math.Min(blockFromActiveImage, blockFromOtherImage);
                if (minAddress < minBluetoothBlockAddress)
                    minBluetoothBlockAddress = minAddress;
            }

            // With no mirrored pairs there is no offset, and the step stops here.
            if (!bluetoothImageOffset.HasValue)
                throw new InvalidOperationException("Could not find a Bluetooth image offset.");

            // The area covers both images. For example, blocks at 0x1000 and 0x3000 give offset
            // 0x2000, minimum 0x1000 and exclusive end 0x5000.
            var maxBluetoothBlockAddress = minBluetoothBlockAddress + bluetoothImageOffset.Value * 2;

            // When image 2 is active the pointers move down by the offset; for any other value
            // they move up.
            if (originalActiveBluetoothImage == 2)
            {
                _logger.Debug("Switching to Bluetooth image 1.");
                bluetoothImageOffset = bluetoothImageOffset * -1;
            }

            var values = await targetParameterAccess.ReadValuesAsync
                (new[]
                    {
                        Cm3EntryCount,
                        DiscoveryAddress,
                        EzairoEntryCount
                    },
                    true,
                    true).ConfigureAwait(false);

            // Entries before index ezairoCount are left untouched. The list must hold at least
            // ezairoCount + cm3Count entries, or the list indexer throws.
            var ezairoCount = values[EzairoEntryCount].ConvertTo<int>();
            var cm3Count = values[Cm3EntryCount].ConvertTo<int>();
            var discoveryAddress = values[DiscoveryAddress].ConvertTo<List<int>>();

            for (var ezairoIndex = ezairoCount; ezairoIndex < ezairoCount + cm3Count; ezairoIndex++)
            {
                // Continuing the example, with image 1 active a pointer at 0x1200 becomes 0x3200,
                // which is in range, so it is updated. With image 2 active it would become -0xE00,
                // which is out of range, so it stays unchanged.
                var updatedAddress = discoveryAddress[ezairoIndex] + bluetoothImageOffset.Value;
                // The lower bound is inclusive and the upper bound exclusive, so a pointer that
                // would land outside the Bluetooth area keeps its old value.
                if (minBluetoothBlockAddress <= updatedAddress && updatedAddress < maxBluetoothBlockAddress)
                {
                    _logger.Info("Changing Bluetooth pointer from {0} to {1}", discoveryAddress[ezairoIndex], updatedAddress);
                    discoveryAddress[ezairoIndex] = updatedAddress;
                }
            }

            // Only the discovery address list is written back; the two counts are read but never
            // changed.
            var output = new DigitalInstrumentValues
            {
                [DiscoveryAddress] = discoveryAddress
            };

            _logger.Debug("Writing wireless discovery mda values...");
            targetParameterAccess.WriteValues(output, MirroredParameterOption.UpdateAll, true);

            // Without a commit, the written values are left for a later step to commit.
            if (_commitWrites)
            {
                _logger.Debug("Committing wireless discovery mda updates...");
                await targetParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }
    }
}
