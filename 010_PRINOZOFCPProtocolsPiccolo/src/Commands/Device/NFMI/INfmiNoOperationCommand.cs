/*
 * Contract for running the NFMI no-operation command, which has no arguments and no result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.NoOpV1 instead.")]
    public interface INfmiNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunNmfiNoOperationCommandAsync();
    }
}
