/*
 * Declares the V2 indicator run, which takes the same byte flags and IndicatorIds as V1 but
 * returns an IUiExecIndicatorV2Response holding a UiErrorCodes return code and a request id byte.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecIndicatorV2Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiExecIndicatorV2Response> ExecIndicatorAsync(
            byte flags,
            IndicatorIds indicatorId);

        IPiccoloCommand<IUiExecIndicatorV2Response> CreateCommand(
            byte flags,
            IndicatorIds indicatorId);
    }
}
