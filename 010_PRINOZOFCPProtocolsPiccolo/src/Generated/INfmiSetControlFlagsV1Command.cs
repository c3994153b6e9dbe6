/*
 * A command that changes NFMI control flags: the flags are an NfmiSetControlFlagsV1ControlFlags
 * value passed with setBitsToOne, and no data comes back.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiSetControlFlagsV1Command : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, NfmiSetControlFlagsV1ControlFlags controlFlags);
        
    }
}
