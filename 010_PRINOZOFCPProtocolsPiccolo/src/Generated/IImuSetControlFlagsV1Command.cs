/*
 * Both entry points take setBitsToOne, the V1 flag enum, and an optional force byte that defaults
 * to 0; no data comes back.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuSetControlFlagsV1Command : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force = 0);

        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force = 0);
    }
}
