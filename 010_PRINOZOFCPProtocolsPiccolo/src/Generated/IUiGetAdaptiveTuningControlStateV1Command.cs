/*
 * Declares a read of the V1 adaptive tuning state with no parameters. Both forms return an
 * IUiGetAdaptiveTuningControlStateV1Response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAdaptiveTuningControlStateV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiGetAdaptiveTuningControlStateV1Response> GetAdaptiveTuningControlStateAsync();

        IPiccoloCommand<IUiGetAdaptiveTuningControlStateV1Response> CreateCommand();
    }
}
