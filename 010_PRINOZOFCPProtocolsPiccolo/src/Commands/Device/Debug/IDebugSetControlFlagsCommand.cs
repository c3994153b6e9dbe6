/*
 * Command contract that changes the debug control flags given in controlFlags, with
 * setCommandFlagsToOne selecting the direction of the change.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.SetControlFlagsV1 instead.")]
    public interface IDebugSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, DebugControlFlags controlFlags);
    }
}
