/*
 * The V1a variant of set-control-flags uses its own flag enum and has no force byte; otherwise it
 * has the same two entry points.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuSetControlFlagsV1aCommand : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags);

        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags);
    }
}
