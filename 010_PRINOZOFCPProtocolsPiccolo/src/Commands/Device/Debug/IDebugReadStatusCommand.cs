/*
 * Command contract that reads the debug status and returns it as DebugStatusFlags.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetStatusV1 instead.")]
    public interface IDebugReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DebugStatusFlags> ReadDebugStatusCommandAsync();
    }
}
