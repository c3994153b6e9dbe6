/*
 * Has no decoded fields for this exception kind; only the raw bytes are exposed.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2CfxInterimWatchdogResponse
    {
        IReadOnlyList<byte> GetBytes();
    }
}
