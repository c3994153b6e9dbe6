/*
 * Registers creation of the battery health service for Piccolo devices. It declares
 * IBatteryHealthService as the component type and reports support only when the context is
 * Piccolo. It builds the service from the Piccolo protocol's active and inactive firmware version
 * commands, its AFS read command and the context's log.
 */
using System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Factory
{
    public class BatteryHealthFactory : DeviceComponentFactory
    {
        public override Type ComponentType => typeof(IBatteryHealthService);

        public override object CreateComponent(IDeviceContext context)
        {
            var portocol = context.FirmwareProtocol.AsPiccoloProtocol();
            var readLogCommand = portocol.Services.Programming.Afs.ReadV1;
            var inactiveFirmwareVersion = portocol.Services.Programming.Device.GetInactiveFirmwareVersionV1;
            var activeFirmwareVersion = portocol.Services.Programming.Device.GetFirmwareVersionV1;
            return new BatteryHealthService(activeFirmwareVersion, inactiveFirmwareVersion, readLogCommand, context.Log);
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return context.IsPiccolo;
        }
    }
}
