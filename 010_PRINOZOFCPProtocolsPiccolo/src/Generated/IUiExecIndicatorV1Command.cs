/*
 * Declares an indicator run command that takes a raw flags byte and an IndicatorIds value. Neither
 * the awaitable call nor the built command returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecIndicatorV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task ExecIndicatorAsync(
            byte flags,
            IndicatorIds indicatorId);

        IPiccoloCommand<INullResponse> CreateCommand(
            byte flags,
            IndicatorIds indicatorId);
    }
}
