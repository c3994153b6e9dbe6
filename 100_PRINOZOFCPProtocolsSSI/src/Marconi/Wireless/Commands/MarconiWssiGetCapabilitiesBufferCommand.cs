/*
 * Gets the capabilities buffer in one exchange. The raw request has the same seven-byte 0xC1
 * header used for processed slave commands, with the length 5 in it, followed by the command code
 * 0x05. Five bytes are read back and returned to the base class, which was given the
 * bit-flag-to-capability dictionary when this object was built.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiGetCapabilitiesBufferCommand : GetCapabilitiesCommandBase {
        private const byte GetCapabilitiesBufferCommandCode = 0x05;
        private const byte GetCapabilitiesBufferLength = 0x05;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        public MarconiWssiGetCapabilitiesBufferCommand(Dictionary<ulong, SSI.Wired.Capability> bitFlagToCapabilityDictionary)
                : base(bitFlagToCapabilityDictionary) {
        }

        protected override byte[] GetCapabilitiesBuffer() {
            // Bytes 0x00 and the length form the big-endian result size, 0x0005.
            byte[] capabilitiesRequest = new byte[] {
                0xC1,     0x00, 0x02, 0x00, 0x0C,
                0x00, GetCapabilitiesBufferLength,
                GetCapabilitiesBufferCommandCode
            };

            // This call is synchronous and waits until the connection returns the five requested
            // bytes.
            return _connection.ExchangeData(capabilitiesRequest, GetCapabilitiesBufferLength);
        }
    }
}
