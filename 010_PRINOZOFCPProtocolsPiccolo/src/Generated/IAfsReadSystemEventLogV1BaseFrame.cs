/*
 * Base of a system event log record, with casts to the default and NVM layouts and to their base
 * forms.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadSystemEventLogV1BaseFrame : IAfsReadSystemEventLogV1Frame
    {
        IAfsReadSystemEventLogV1DefaultFrame AsDefaultFrame();
        IAfsReadSystemEventLogV1NvmFrame AsNvmFrame();
        IAfsReadSystemEventLogV1DefaultBaseFrame AsDefaultBaseFrame();
        IAfsReadSystemEventLogV1NvmBaseFrame AsNvmBaseFrame();
    }
}
