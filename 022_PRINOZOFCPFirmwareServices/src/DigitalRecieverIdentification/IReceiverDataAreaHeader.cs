/*
 * Describes the receiver data area header: its keyword, version numbers, data length and start
 * offset, and the receiver memory's size, page size, type and page write time.
 */
namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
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
}
