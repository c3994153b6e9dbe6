/*
 * The NVM system event layout, which types Code as SystemEventNvmCodes and adds an erase flag, an
 * address and bad-page details.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadSystemEventLogV1NvmBaseFrame : IAfsReadSystemEventLogV1BaseFrame, IAfsReadSystemEventLogV1Frame
    {
        SystemEventNvmCodes Code { get; }
        bool Erase { get; }
        uint Address { get; }
        ushort BadPage { get; }
        ushort ReplacementPage { get; }
        ushort BadPageCount { get; }
    }
}
