/*
 * Declares the start visible indicator command, which takes a feature and an unsigned 32-bit
 * duration. Unlike the plain write commands, both the awaitable call and the built command report
 * a SysErrorCodes value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysStartVisibleIndicatorV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<SysErrorCodes> StartVisibleIndicatorAsync(
            VisibleIndicatorFeatures feature,
            uint duration);

        IPiccoloCommand<SysErrorCodes> CreateCommand(
            VisibleIndicatorFeatures feature,
            uint duration);
    }
}
