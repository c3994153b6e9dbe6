/*
 * Registers ReceiverInfoFeature as the IReceiverInfoFeature component, but only when the device
 * protocol offers the three commands it always needs.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.CalteVo.FirmwareServices.ReceiverID.Factory
{
    public class ReceiverInfoFeatureFactory : DeviceComponentFactory
    {
        public const string LogCategory = "Receiver Info";

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            var missingInterface = new StringBuilder();
            // The receiver type and digital data commands are not checked, because the feature
            // works without them.
            this.AppendInfoIfMissingCommands(missingInterface, context.FirmwareProtocol,
                                             typeof(IRefreshStatusCommand),
                                             typeof(IGetReceiverIdCommand),
                                             typeof(IStartReceiverIdDetectionCommand));

            if (missingInterface.Length > 0)
            {
                // The names of the missing commands are logged under this category before the
                // component is reported as unsupported.
                context.Log.Info(LogCategory, missingInterface.ToString());
                return false;
            }

            return true;
        }

        public override Type ComponentType { get { return typeof(IReceiverInfoFeature); } }

        public override object CreateComponent(IDeviceContext context)
        {
            return new ReceiverInfoFeature();
        }
    }
}
