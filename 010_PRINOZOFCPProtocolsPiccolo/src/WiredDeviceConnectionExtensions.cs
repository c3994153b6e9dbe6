/*
 * Wraps a wired connection in a checksum-protected connection. The wrapper uses a new
 * retry-request factory and the default delay, clock, checksum generator and busy timeout.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Contains the extensions for all wired connections.
    /// </summary>
    public static class WiredDeviceConnectionExtensions
    {
        public static IChecksumProtectedDeviceConnection ProtectWithChecksum(this IWiredDeviceConnection connection, Logger logger)
        {
            return new ChecksumProtectedDeviceConnection(logger, connection, new RetryRequestPacketFactory());
        }
    }
}
