/*
 * Header of a receiver's data area: an identifying keyword, a version pair, and unsigned sizes and
 * offsets that describe its memory layout.
 */
namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IReceiverDataAreaHeader
{
    int Keyword { get; }
    int MajorVersion { get; }
    int MinorVersion { get; }
    uint DataLength { get; }
    uint DataStartOffset { get; }
    uint TotalMemorySize { get; }
    uint MemoryPageSize { get; }
    int MemoryType { get; }
    int MemoryPageWriteTimeMilliseconds { get; }
}
