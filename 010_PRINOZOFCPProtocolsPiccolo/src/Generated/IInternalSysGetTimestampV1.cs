/*
 * Declares an argument-free command that returns a 32-bit timestamp, either awaited directly or
 * built through CreateCommand.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalSysGetTimestampV1Command : IIsSupportedCommand
    {
        Task<UInt32> GetTimestampAsync();
        IPiccoloCommand<UInt32> CreateCommand();
    }
}
