/*
 * Exposes the device status flags for readiness, programming mode and its force options, NVM write
 * error and exception, plus raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetStatusV1Response
    {
        bool Ready { get; }
        bool ProgrammingMode { get; }
        bool NvmWriteError { get; }
        bool Exception { get; }
        bool ProgrammingModeForceReinit { get; }
        bool ProgrammingModeForceExit { get; }
        /// <summary>
        /// ClientId, GrantedId and PreviousId are plain bytes with no enum type attached.
        /// </summary>
        byte ClientId { get; }
        byte GrantedId { get; }
        byte PreviousId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
