/*
 * Exposes one read-only integer, BufferLength, whose value each implementer supplies.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.BufferLength
{
    public interface IRealTimeDataBufferLengthTrait
    {
        int BufferLength { get; }
    }
}
