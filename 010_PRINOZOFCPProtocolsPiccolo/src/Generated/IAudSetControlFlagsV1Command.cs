/*
 * Sends one control-flags update in which the setBitsToOne bool and the
 * AudSetControlFlagsV1ControlFlags selection travel together.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudSetControlFlagsV1Command : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, AudSetControlFlagsV1ControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, AudSetControlFlagsV1ControlFlags controlFlags);
    }
}
