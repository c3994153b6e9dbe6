using System;
using System.Text;

using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
namespace PRINOZO.CalteVo.FirmwareServices.RecieverID.Factory
{
    /// <summary>
    /// Factory for creating an <see cref="IReceiverInfoFeature" />.
    /// </summary>
    public class ReceiverInfoFeatureFactory : DeviceComponentFactory
    {
        /// <summary>
        /// The log category used for <see cref="ReceiverInfoFeature" />.
        /// </summary>
        public const string LogCategory = "Receiver Info";

        /// <summary>
        /// Checks if the required commands needed to create the component are supported.
        /// </summary>
        /// <param name="context">An <see cref="IDeviceContext" /> instance</param>
        /// <returns>
        /// A flag indicating whether the required commands needed to create the component are supported.
        /// </returns>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // Support depends only on the commands this protocol exposes; the optional type and
            // digital data commands are not checked.
            var protocol = context.FirmwareProtocol;
            var infoBuilder = new StringBuilder();

            // Each missing required command appends text, so an empty builder means all three are
            // present.
            AppendInfoIfMissingCommands(
                infoBuilder,
                protocol,
                typeof(IRefreshStatusCommand),
                typeof(IGetReceiverIdCommand),
                typeof(IStartReceiverIdDetectionCommand));

            if (infoBuilder.Length > 0)
            {
                // Missing commands are logged at info level and the component is simply not
                // created.
                context.Log.Info(LogCategory, infoBuilder.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the type of the component: <see cref="IReceiverInfoFeature" />.
        /// </summary>
        /// <value>
        /// The type of the component being created.
        /// </value>
        public override Type ComponentType
        {
            get { return typeof(IReceiverInfoFeature); }
        }

        /// <summary>
        /// Creates the <see cref="ReceiverInfoFeature" />.
        /// </summary>
        /// <param name="context">
        /// An <see cref="IDeviceContext" /> instance that can be used by the factory to access the underlying
        /// device.
        /// </param>
        /// <returns>
        /// An instance of the new <see cref="IReceiverInfoFeature" />.
        /// </returns>
        public override object CreateComponent(IDeviceContext context)
        {
            // Dependencies marked NeedsDependency are filled in by the component framework, not by
            // this constructor.
            return new ReceiverInfoFeature();
        }
    }
}
