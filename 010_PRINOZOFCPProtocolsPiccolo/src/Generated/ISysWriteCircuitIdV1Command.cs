/*
 * Declares a circuit id write that takes a string. This interface sets no encoding or length, and
 * neither the call nor the built command returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteCircuitIdV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteCircuitIdAsync(
            string circuitId);

        IPiccoloCommand<INullResponse> CreateCommand(
            string circuitId);
    }
}
