/*
 * Reads one real-time data buffer over the wireless exchange connection. It refuses to run unless
 * real-time data is marked active. It then sends 0xC4 followed by the buffer length as a two-byte
 * big-endian word and expects that many bytes back. The capability filter offers this command only
 * when RealTimeData is in the device's capability set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    [HiddenCommand(Unsafe = true)]
    public class WirelessReadRealTimeDataCommand : ICapabilityDependentCommand
    {
        public static readonly byte ReadRealTimeDataCommandCode = 0xC4;

        [NeedsDependency]
        private readonly IRealTimeDataBufferLengthTrait _rtdBufferLengthTrait;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly IRealTimeDataActiveStatus _status;

        public byte[] ReadRealTimeData()
        {
            // Throws with no message. Whatever sets IsRealTimeDataActive must have done so before
            // this call.
            if (!_status.IsRealTimeDataActive)
            {
                throw new InvalidOperationException();
            }

            // The same BufferLength value sets both the length field sent and the receive count.
            // For example, a length of 64 sends C4 00 40 and reads 64 bytes.
            var command =
                new byte[] { ReadRealTimeDataCommandCode }.Concat(_rtdBufferLengthTrait.BufferLength.ToBigEndianBytes(wordSize: 2))
                    .ToArray();
            return _connection.ExchangeData(command, _rtdBufferLengthTrait.BufferLength);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RealTimeData);
        }
    }
}
