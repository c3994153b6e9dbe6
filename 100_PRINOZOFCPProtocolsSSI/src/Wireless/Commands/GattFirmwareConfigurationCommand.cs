using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Given a GATT characteristic that is a firmware version, return the firmware version.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.Commands.GattVersionNumberCommand" />
    /// <seealso cref="PRINOZO.FCP.Protocols.Commands.IFirmwareConfigurationCommand" />
    public class GattFirmwareConfigurationCommand : GattVersionNumberCommand, IFirmwareConfigurationCommand
    {
        /// <summary>
        /// The logger.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattFirmwareConfigurationCommand"/> class.
        /// </summary>
        /// <param name="gattAccess">The bluetooth gatt access.</param>
        public GattFirmwareConfigurationCommand(IBluetoothGattAccess gattAccess = null) : base(gattAccess, true)
        {
        }

        /// <summary>
        /// Get the firmware configuration version from the device.
        /// </summary>
        /// <param name="forceRead">Ignore cached values and refresh firmware version from device.</param>
        /// <returns>The firmware configuration version.</returns>
        public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false)
        {
            // Blocks the calling thread until the asynchronous read finishes, so exceptions from
            // the async path surface here unchanged.
            return GetFirmwareConfigurationVersionAsync(forceRead).AwaitSynchronously();
        }

        /// <summary>
        /// Asynchronously get the firmware configuration version.
        /// </summary>
        /// <param name="forceRead">Ignore cached values and refresh firmware version from device.</param>
        /// <returns>The firmware configuration version.</returns>
        /// <exception cref="System.NotImplementedException">This GattFirmwareConfigurationVersion implementation does not support forceRead.</exception>
        /// <exception cref="System.IO.InvalidDataException">
        /// ReadCharacteristic returned no data.
        /// or
        /// ReadCharacteristic returned data of insufficient length.
        /// </exception>
        public async Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false)
        {
            // Only the cached read is supported here; asking for a fresh read fails before any
            // device access.
            if (forceRead)
            {
                throw new NotImplementedException("This GattFirmwareConfigurationVersion implementation does not support forceRead.");
            }

            // The cached read is always used, so repeated calls may return the same bytes without
            // touching the device.
            var data = await GetVersionNumberDataAsync(false).ConfigureAwait(false);
            if (data == null)
            {
                throw new InvalidDataException("ReadCharacteristic returned no data.");
            }

            // Bytes 6 to 10 hold the configuration fields, so at least 11 bytes are required; a
            // 6-byte firmware version payload fails this check.
            if (data.Length < 11)
            {
                throw new InvalidDataException("ReadCharacteristic returned data of insufficient length.");
            }

            // The first six bytes belong to the firmware version, and the configuration starts at
            // offset 6.
            var customer = data[6];
            var model = data[7];
            var revision = data[8];
            var submodel = data[9];
            var variant = data[10];

            // Each field is taken from a single byte, so every value lies in 0 to 255.
            var result = new FirmwareConfigurationVersion(customer,
                model,
                revision,
                submodel,
                variant);

            _logger.Debug("Get Firmware Configuration -> {0}", result);
            return result;
        }
    }
}
