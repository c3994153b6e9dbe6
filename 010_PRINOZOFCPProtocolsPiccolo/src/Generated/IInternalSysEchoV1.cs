/*
 * Declares a command that sends input bytes and returns the reply as a byte array, either awaited
 * directly or built through CreateCommand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalSysEchoV1Command : IIsSupportedCommand
    {
        Task<byte[]> EchoAsync(
            IReadOnlyList<byte> inputData);
        IPiccoloCommand<byte[]> CreateCommand(
            IReadOnlyList<byte> inputData);
    }
}
