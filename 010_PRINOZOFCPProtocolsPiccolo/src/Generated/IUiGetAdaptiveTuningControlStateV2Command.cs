/*
 * Declares a read of the V2 adaptive tuning state with no parameters. Both forms return an
 * IUiGetAdaptiveTuningControlStateV2Response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAdaptiveTuningControlStateV2Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiGetAdaptiveTuningControlStateV2Response> GetAdaptiveTuningControlStateAsync();

        IPiccoloCommand<IUiGetAdaptiveTuningControlStateV2Response> CreateCommand();
    }
}
