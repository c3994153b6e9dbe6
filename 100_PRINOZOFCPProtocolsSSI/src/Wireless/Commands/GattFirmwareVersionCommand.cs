using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using System.IO;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Given a GATT characteristic that is a firmware version, return the firmware version.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.Commands.GattVersionNumberCommand" />
    /// <seealso cref="PRINOZO.FCP.Protocols.Commands.IFirmwareVersionCommand" />
    public class GattFirmwareVersionCommand : GattVersionNumberCommand, IFirmwareVersionCommand
    {
        /// <summary>
        /// The logger.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;


        /// <summary>
        /// Initializes a new instance of the <see cref="GattFirmwareVersionCommand"/> class.
        /// </summary>
        /// <param name="gattAccess">The bluetooth gatt access.</param>
        public GattFirmwareVersionCommand(IBluetoothGattAccess gattAccess = null) : base(gattAccess, true)
        {
        }

        /// <summary>
        /// Get the version number of the software on the device.
        /// </summary>
        /// <param name="forceRead">Ignore cached firmware version and refresh from device.</param>
        /// <returns>The firmware version.</returns>
        /// <exception cref="InvalidDataException">ReadCharacteristic returned no data.
        /// or
        /// ReadCharacteristic returned data of insufficient length.</exception>
        public async Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false)
        {
            // Unlike the configuration command, this passes forceRead through, so callers can
            // bypass the cache.
            var data = await GetVersionNumberDataAsync(forceRead).ConfigureAwait(false);
            if (data == null)
            {
                throw new InvalidDataException("ReadCharacteristic returned no data.");
            }

            // Bytes 0 to 5 are read below, so anything shorter than 6 bytes is rejected rather
            // than indexed out of range.
            if (data.Length < 6)
            {
                throw new InvalidDataException("ReadCharacteristic returned data of insufficient length.");
            }

            var customer = data[0];
            var model = data[1];
            var revision = data[2];
            var submodel = data[3];
            // The variant is two bytes in big-endian order; for example 0x01, 0x2C gives 0x012C =
            // 300.
            var variant = data[4] << 8 | data[5];

            var result = new FirmwareVersion(customer,
                model,
                revision,
                submodel,
                variant);

            // The message says configuration although this logs the firmware version.
            _logger.Debug("Get Firmware Configuration -> {0}", result);
            return result;
        }
    }
}
