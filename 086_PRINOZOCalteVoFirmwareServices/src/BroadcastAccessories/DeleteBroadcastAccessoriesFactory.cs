/*
 * Builds DeleteBroadcastAccessories for devices that speak the Piccolo protocol. It wires in the
 * RF delete-broadcast-device command, the LPI version command and a logger bound to its own
 * category. IsComponentSupportedFor reports support only when both commands exist and say they are
 * supported.
 */
using System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.CalteVo.FirmwareServices.BroadcastAccessories
{
    public class DeleteBroadcastAccessoriesFactory : DeviceComponentFactory
    {
        private readonly string _logCategory = "Delete Broadcast accessories";

        public override Type ComponentType => typeof (IDeleteBroadcastAccessories);

        public override object CreateComponent(IDeviceContext context)
        {
            // A non-Piccolo protocol yields null here, which is turned into a
            // NotSupportedException.
            var to = (context.FirmwareProtocol as IPiccoloProtocol)?.Services;

            if (to == null)
            {
                throw new NotSupportedException("The device does not support the required protocol services for "
                    + ComponentType.Name + ".");
            }

            var deleteBroadcastListCommand = to.Programming.Device.RF.DeleteBroadcastDeviceV1; 
            var getLpiVersionV1Command = to.Programming.Lpi.GetVersionV1;
            
            var logger = context.Log.BindCategory(_logCategory);

            // The three-argument constructor is used, so the shared hearing aid configuration
            // factory applies.
            return new DeleteBroadcastAccessories(deleteBroadcastListCommand, getLpiVersionV1Command, logger);
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            var services = context.FirmwareProtocol as IPiccoloProtocol;

            if (services != null)
            {
                // Null-conditional access makes a missing RF service or delete command count as
                // unsupported instead of throwing.
                bool isDeleteSupported = services.Services.Programming.Device.RF?.DeleteBroadcastDeviceV1?.IsSupported ?? false;
                if (isDeleteSupported == true
                    && services.Services.Programming.Lpi.GetVersionV1?.IsSupported == true)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
