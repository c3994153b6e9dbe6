/*
 * Controls a device's real-time data stream with a reference count shared by all open connections.
 * The first OpenConnection runs the start command, and closing the last connection runs the stop
 * command; every connection reads through the same read delegate. Availability is decided from the
 * capability set passed to IsCommandAvailableForCapabilities, which is stored and later combined
 * with the firmware platform to give a buffer version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.BufferLength;

namespace PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData
{
    public class RealTimeDataAccess : IRealTimeDataBufferLengthTrait, ICapabilityDependentCommand
    {
        private readonly Action _startCommand;
        private readonly Action _stopCommand;
        private readonly Func<byte[]> _readCommand;

        /// <summary>
        /// Number of connections opened and not yet disposed; it is changed only under the lock in
        /// OpenConnection and CloseConnection.
        /// </summary>
        private int _references;
        private HashSet<Capability> _capabilities;

        [NeedsDependency]
        private readonly IFirmwareConfigurationCommand _platformProvider;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Needs IsCommandAvailableForCapabilities to have stored a capability set first, since
        /// _capabilities starts null and VersionForDevice reads it.
        /// </summary>
        public int BufferVersion => VersionForDevice(_capabilities, _platformProvider.GetFirmwareConfigurationVersion(false));

        public RealTimeDataAccess(Action startAndRefreshStatusCommand, Action stopAndRefreshStatusCommand,
            Func<byte[]> readCommand, int realTimeDataBufferSize)
        {
            BufferLength = realTimeDataBufferSize;

            _startCommand = startAndRefreshStatusCommand;
            _stopCommand = stopAndRefreshStatusCommand;
            _readCommand = readCommand;
        }

        public static RealTimeDataAccess CreateControlStructureAccess(
            IGeneralPurposeBufferReader generalPurposeBufferReader,
            Action startAndRefreshStatusCommand,
            Action stopAndRefreshStatusCommand, IProtocolBufferLengthTrait ssiSize, int realTimeDataBufferSize)
        {
            // The read offset places the real-time data at the end of the protocol buffer,
            // measured from the start of the general-purpose buffer: with 512 buffer bytes, 64
            // real-time bytes and a 16-byte offset, it reads 64 bytes from offset 432.
            return new RealTimeDataAccess(startAndRefreshStatusCommand,
                stopAndRefreshStatusCommand,
                () =>
                    generalPurposeBufferReader.ReadFromGeneralPurposeBuffer(
                        (ushort) (ssiSize.BufferByteCount -
                                  realTimeDataBufferSize -
                                  generalPurposeBufferReader.GeneralPurposeBufferOffsetInBytes),
                        realTimeDataBufferSize), realTimeDataBufferSize);
        }

        /// <summary>
        /// Roxo devices get the highest listed real-time version they support, checked from 3 down,
        /// so a set with both V2 and Streaming gives 2. Other platforms get -1 when RealTimeData is
        /// present. Zero means no real-time data.
        /// </summary>
        public static int VersionForDevice(HashSet<Capability> capability,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {

            if (firmwareConfigurationVersion.FirmwarePlatform == FirmwarePlatform.Roxo)
            {
                if (capability.Contains(Capability.RoxoRealTimeDataV3))
                {
                    return 3;
                }

                if (capability.Contains(Capability.RoxoRealTimeDataV2))
                {
                    return 2;
                }

                if (capability.Contains(Capability.RoxoRealTimeStreaming))
                {
                    return 1;
                }

                return 0;
            }

            return capability.Contains(Capability.RealTimeData) ? -1 : 0;
        }

        public IRealTimeDataConnection OpenConnection()
        {
            lock (this)
            {
                _references++;
                if (_references == 1)
                {
                    _startCommand();
                }

                _logger.Debug("Start Real Time Data Processing.");
                // The connection's dispose callback is CloseConnection, so each disposed
                // connection undoes this increment once.
                return new ConfigurableRealTimeDataConnection(_readCommand, CloseConnection);
            }
        }

        private void CloseConnection()
        {
            lock (this)
            {
                _references--;
                if (_references == 0)
                {
                    _stopCommand();
                }
                _logger.Debug("Stop Real Time Data Processing.");
            }
        }

        public int BufferLength { get; private set; }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            _capabilities = capabilities;
            // Zero is the only version that marks the command unavailable; the -1 given for
            // non-Roxo platforms still counts as available.
            return BufferVersion != 0;
        }
    }
}
