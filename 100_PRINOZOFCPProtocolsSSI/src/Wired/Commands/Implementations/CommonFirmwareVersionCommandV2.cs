/*
 * Reads a device firmware version by sending one command byte through a general-purpose buffer
 * exchange and decoding a six-byte reply into a FirmwareVersion. The exchange runs synchronously
 * and the result is wrapped in an already completed task. Availability is either unconditional or
 * tied to one capability given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonFirmwareVersionCommandV2 : IFirmwareVersionCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        private const byte FirmwareVersionCommandCode = 0x0B;
        /// <summary>
        /// Null means the command depends on no capability, so IsCommandAvailableForCapabilities
        /// returns true for any set.
        /// </summary>
        private Capability? _associatedCapability;

        public CommonFirmwareVersionCommandV2(Capability? associatedCapability)
        {
            _associatedCapability = associatedCapability;
        }

        public Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false)
        {
            // Any forceRead request throws before anything is sent to the device.
            if (forceRead)
            {
                throw new NotImplementedException("This SSI GetFirmwareVersion implementation does not support forceRead.");
            }

            var responseBytes = _connection.ExchangeFromGeneralPurposeBuffer(new byte[] { FirmwareVersionCommandCode }, 6);
            // Bytes 0 to 3 are passed through in order, and bytes 4 and 5 form a little-endian
            // ushort, so a reply ending 0x34, 0x12 gives 0x1234.
            var firmwareVersion = new FirmwareVersion(
                responseBytes[0],
                responseBytes[1],
                responseBytes[2],
                responseBytes[3],
                (ushort)(responseBytes[4] | (responseBytes[5] << 8)));
            _logger.Debug(() => $"Get Firmware Version -> {firmwareVersion}");
            return Task.FromResult(firmwareVersion);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return !_associatedCapability.HasValue || capabilities.Contains(_associatedCapability.Value);
        }
    }
}
