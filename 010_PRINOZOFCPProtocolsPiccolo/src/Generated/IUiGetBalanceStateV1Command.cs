/*
 * Declares a read of the balance state with no parameters. Both forms return an
 * IUiGetBalanceStateV1Response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetBalanceStateV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiGetBalanceStateV1Response> GetBalanceStateAsync();

        IPiccoloCommand<IUiGetBalanceStateV1Response> CreateCommand();
    }
}
