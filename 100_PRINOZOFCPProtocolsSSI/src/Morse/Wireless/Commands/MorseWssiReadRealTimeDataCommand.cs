/*
 * Reads one real-time data buffer by sending a single command byte and receiving as many bytes as
 * the injected buffer-length trait reports. It does this only while real-time data is flagged
 * active, and it is offered only to devices that report the RealTimeData capability.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wireless.Commands
{
    public class MorseWssiReadRealTimeDataCommand : ICapabilityDependentCommand
    {
        public static readonly byte ReadRealTimeDataCommandCode = 0xC4;

        [NeedsDependency]
        private readonly IRealTimeDataBufferLengthTrait _rtdBuffer;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly IRealTimeDataActiveStatus _status;

        public byte[] ReadRealTimeData()
        {
            // The check comes before any exchange, so nothing is sent while collection is
            // inactive.
            if (!_status.IsRealTimeDataActive)
            {
                throw new InvalidOperationException("Real time data is not currently active and therefore cannot be read");
            }

            return _connection.ExchangeData(new[] {ReadRealTimeDataCommandCode}, _rtdBuffer.BufferLength);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RealTimeData);
        }
    }
}
