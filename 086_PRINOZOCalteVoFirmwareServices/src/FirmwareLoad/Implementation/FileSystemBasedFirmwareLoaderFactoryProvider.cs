/*
 * Decides whether a device context can host a firmware loader and, if so, builds an
 * FwiFileFirmwareLoaderFactory for it. IsComponentSupportedFor collects every failed requirement
 * as text in one StringBuilder: whatever the command helper appends for seven command types, plus
 * a line when the protocol is not a PiccoloProtocol. Any collected text is logged and turns the
 * result false. CreateComponent repeats only the Piccolo check, through context.IsPiccolo, and
 * then passes the protocol, the Piccolo metadata provider and a category-bound logger to the new
 * factory.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareLoad.Implementation
{
    /// <summary>
    /// Component factory provider for an IFileSystemBasedFirmwareLoaderFactory. Builds an IFileSystemBasedFirmwareLoaderFactory
    /// with the defaults that are suitable for most FCP usage in Zenrovio. </summary>
    /// <remarks>This API supports the HearingAid Library framework and is not intended to be used
    /// directly from your code.</remarks>
    [Obsolete("FirmwareLoad is no longer maintained. Use Manufacturing Suite or Ignite instead.", false)]
    public class FileSystemBasedFirmwareLoaderFactoryProvider : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            IProtocol protocol = context.FirmwareProtocol;
            var sb = new StringBuilder();

            // The helper is given the shared builder and seven command interface types; the
            // outcome depends only on whether anything ends up in sb.
            AppendInfoIfMissingCommands(sb, protocol, typeof(IReadDeviceStatusCommand), typeof(IRequestProgrammingModeCommand), typeof(IRadioFrequencyReadStatusCommand), typeof(IRadioFrequencyReadMacAddressCommand), typeof(ISystemResetCommand),
                                        typeof(ISystemWriteMemoryCommand), typeof(ISystemCheckMemoryCommand));

            if (!(protocol is PiccoloProtocol))
            {
                sb.AppendLine("Firmware update requires a Piccolo protocol.");
            }

            bool toReturn = true;
            // An empty builder means every requirement passed; text from either the command helper
            // or the protocol check makes the result false and is logged once under "Firmware
            // Load".
            if (sb.Length > 0)
            {
                toReturn = false;
                context.Log.Info("Firmware Load", sb.ToString());
            }

            return toReturn;
        }

        public override Type ComponentType { get; } = typeof(IFileSystemBasedFirmwareLoaderFactory);

        public override object CreateComponent(IDeviceContext context)
        {
            // This checks context.IsPiccolo rather than the protocol type, and throws
            // ArgumentException when it is false, so callers are expected to have run
            // IsComponentSupportedFor first.
            if (!(context.IsPiccolo))
            {
                throw new ArgumentException(@"definition.FirmwareProtocol must be a PiccoloProtocol");
            }

            // The category is bound to ComponentType, the IFileSystemBasedFirmwareLoaderFactory
            // interface type.
            ICategorizedLogger log = context.Log.BindCategory(ComponentType);
            return new FwiFileFirmwareLoaderFactory(context.FirmwareProtocol, context.Piccolo.MetadataProvider, log);
        }
    }
}
