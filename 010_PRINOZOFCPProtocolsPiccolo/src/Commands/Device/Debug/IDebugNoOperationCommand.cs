/*
 * Command contract for the debug no-operation command; it takes no arguments and completes without
 * a result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.NoOpV1 instead.")]
    public interface IDebugNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunDebugNoOperationCommandAsync();
    }
}
