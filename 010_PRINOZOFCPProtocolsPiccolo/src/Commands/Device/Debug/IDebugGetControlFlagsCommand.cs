/*
 * Command contract that reads the debug control flags from the device as one DebugControlFlags
 * value.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetControlFlagsV1 instead.")]
    public interface IDebugGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DebugControlFlags> GetControlFlagsAsync();
    }
}
