using PRINOZO.RENVENO.Protocols.Commands;
using PRINOZO.RENVENO.Protocols.Piccolo.Commands;

namespace PRINOZO.RENVENO.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The real-time service exposes only the data request command.
    /// </summary>
    public interface IRealTimeService
    {
        IRtsRequestDataV1Command RequestDataV1 {get;}
    }
}
