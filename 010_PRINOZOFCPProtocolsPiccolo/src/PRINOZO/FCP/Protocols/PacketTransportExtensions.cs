/*
 * Adds a single-packet overload that wraps the packet in a one-element array and delegates to
 * ProcessPacketsAsync, returning its byte result.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
    public static class PacketTransportExtensions
    {
        public static Task<byte[]> ProcessPacketAsync(this IPacketTransport packetTransport, Packet packet, CancellationToken cancellationToken = default)
        {
            return packetTransport.ProcessPacketsAsync([packet], cancellationToken);
        }
    }
}
