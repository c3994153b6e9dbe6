/*
 * Builds a retry request Packet from an error count, with no command code.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    public interface IRetryRequestPacketFactory
    {
        Packet CreateRetryRequestPacket(int errorCount);
    }
}
