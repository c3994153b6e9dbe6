/*
 * Decides whether a device can offer the real-time data provider, and builds it. Support needs
 * both the real-time data access component and the firmware configuration command: the provider's
 * buffer version comes from the first, and RealTimeDataProvider.BeginReading picks its reader
 * through the second.
 */
using System;

using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Factory
{
    public class RealTimeDataProviderFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return
                context.FirmwareProtocol.IsComponentSupported<RealTimeDataAccess>() &&
                context.FirmwareProtocol.IsComponentSupported<IFirmwareConfigurationCommand>();
        }

        public override Type ComponentType => typeof(IRealTimeDataProvider);

        public override object CreateComponent(IDeviceContext context)
        {
            // The buffer version is read once here and stays fixed for the provider's lifetime;
            // the Roxo reader sizes its result array from it.
            var identifier = context.FirmwareProtocol.GetComponent<RealTimeDataAccess>().BufferVersion;

            return new RealTimeDataProvider(
                context.FirmwareProtocol,
                identifier,
                context.Log.BindCategory(ComponentType));
        }
    }
}
