/*
 * Declares writing the debug inhibit and force bytes together with a setBitsToOne choice. Both
 * bytes default to 0 when they are left out.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugSetControlFlagsV1Command : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0, byte force = 0);

        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0, byte force = 0);
    }
}
