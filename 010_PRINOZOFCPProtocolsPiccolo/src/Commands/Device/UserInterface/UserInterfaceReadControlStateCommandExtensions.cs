/*
 * Two typed helpers wrap the generic control-state read. One checks that the control is a volume
 * control and parses the reply into a VolumeControlState. The other reads the memory control and
 * returns one byte of its reply.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.", false)]
    public static class UserInterfaceReadControlStateCommandExtensions
    {
        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.", false)]
        public static async Task<VolumeControlState> ReadVolumeControlStateAsync(this IUserInterfaceReadControlStateCommand userInterfaceReadControlStateCommand, UserInterfaceControl controlObjectId)
        {
            // The check runs before any device call, so a non-volume control fails fast with
            // ArgumentException.
            if (!controlObjectId.IsVolumeControl())
            {
                throw new ArgumentException("This method only applies to cases where the UserInterfaceControl is a volume control type.", nameof(controlObjectId));
            }
            var controlState = await userInterfaceReadControlStateCommand.ReadUserInterfaceControlStateAsync(controlObjectId).ConfigureAwait(false);
            // The constructor repeats the volume-control check and also requires at least four
            // reply bytes.
            return new VolumeControlState(controlObjectId, controlState);
        }

        [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.", false)]
        public static async Task<byte> ReadMemoryIndexAsync(this IUserInterfaceReadControlStateCommand
            userInterfaceReadControlStateCommand)
        {
            var controlState =
                await userInterfaceReadControlStateCommand
                    .ReadUserInterfaceControlStateAsync(UserInterfaceControl.MemoryControl).ConfigureAwait(false);

            // Byte 1 is taken with no length check. It is the same position that
            // VolumeControlState reads as Index.
            return controlState[1];
        }
    }
}
