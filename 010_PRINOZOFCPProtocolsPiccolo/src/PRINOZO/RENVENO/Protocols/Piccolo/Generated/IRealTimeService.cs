/*
 * Exposes the single real-time command, RequestDataV1, as a read-only property.
 */
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IRealTimeService
    {
        IRtsRequestDataV1Command RequestDataV1 {get;}
    }
}
