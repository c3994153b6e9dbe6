/*
 * Declares the stop visible indicator command. Unlike the start command, it takes only the feature
 * and no duration, and both of its forms report a SysErrorCodes value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysStopVisibleIndicatorV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<SysErrorCodes> StopVisibleIndicatorAsync(
            VisibleIndicatorFeatures feature);

        IPiccoloCommand<SysErrorCodes> CreateCommand(
            VisibleIndicatorFeatures feature);
    }
}
