/*
 * Builds the firmware update agent factory for a device that speaks the Piccolo protocol.
 * CreateComponent takes the product update repository, the agent status decoder, the command
 * processor, the directory service and many Piccolo programming commands from the device context.
 * It checks that the needed AFS and DFU commands are supported, throws InvalidOperationException
 * if anything required is absent, and otherwise passes it all to DeviceFirmwareUpdateAgentFactory.
 * IsComponentSupportedFor checks a different set of prerequisites: the command types, the
 * ParameterSetStyle parameter and the decoder. It logs every missing item together and returns
 * false, or returns true when none is missing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Factory
{
    public class DeviceFirmwareUpdateAgentFeatureFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Parameter "ParameterSetStyle" in group "System"; IsComponentSupportedFor reports the
        /// component unsupported unless the context's AvailableParameters contains it.
        /// </summary>
        private static readonly ParameterIdentifier ParameterSetStyleIdentifier = new ("System", "ParameterSetStyle");

        /// <summary>
        /// Also serves as the logger category and the name in the support messages below.
        /// </summary>
        public override Type ComponentType => typeof(IDeviceFirmwareUpdateAgentFactory);

        public override object CreateComponent(IDeviceContext context)
        {
            // `as` gives null for any protocol that does not implement IPiccoloProtocol, and that
            // case is rejected as a legacy device.
            var protocol = context.FirmwareProtocol as IPiccoloProtocol;

            if (protocol is null)
            {
                throw new InvalidOperationException("DeviceFirmwareUpdateAgentFeatureFactory does not support legacy devices.");
            }

            // Throws when the repository lookup returns null.
            var productUpdateDataProvider = context.DataAccess.GetRepository<IProductUpdateDataProvider>();
            
            if (productUpdateDataProvider is null)
            {
                throw new InvalidOperationException("The firmware service device context's DataAccess property did not have a repository of type IProductUpdateDataProvider available.");
            }
            
            var agentStatusReaderEventDecoder = protocol.VirtualCommands.DfuAgentStatusReaderAndEventDecoder;
            var commandProcessor = protocol.CommandProcessor;
            // Falls back to DirectoryService.Common when the context has none. Only the memory map
            // factory and the assets provider get this fallback; the agent factory below is given
            // context.DirectoryService as it is.
            var directoryService = context.DirectoryService ?? DirectoryService.Common;
            protocol.GetComponent<IMemoryBankPropertyProvider>();
            var nonvolatileMemoryMapFactory = (INonvolatileMemoryMapFactory)new NonvolatileMemoryMapFactory(directoryService);
            var getFittingCompatibilityCommand = protocol.Services.Programming.Device
                .GetFittingCompatibilityV1;
            var getProtocolVersionCommand = protocol.Services.Programming.Device.GetProtocolVersionV1;
            var getFirmwareVersionCommand = protocol.Services.Programming.Device.GetFirmwareVersionV1;
            var getDeviceInformationCommand = protocol.Services.Programming.Device.GetVersionInfoV1;
            var afsReadImageSegmentLogV1Command = protocol.Services.Programming.Afs.ReadImageSegmentLogV1;
            var deviceConnection = protocol.GetComponent<IDeviceConnection>();
            // Its logger is null when context.Log is null, because of the `?.` chain.
            IDeviceFirmwareUpdatePackageAssetsProvider packageAssetsProvider =
                new LocalDeviceFirmwareUpdatePackageAssetsProvider(getFittingCompatibilityCommand,
                    getFirmwareVersionCommand,
                    directoryService, logger: context.Log?.BindCategory(nameof(LocalDeviceFirmwareUpdatePackageAssetsProvider)));
            var afsSubservice = protocol.Services.Programming.Afs;
            var deviceSubservice = protocol.Services.Programming.Device;
            var hashNvmBlockV1 = deviceSubservice.DeviceFirmwareUpdate.HashNvmBlockV1;
            var afsReadPackageCommand = afsSubservice.ReadDfuPackageV1;
            // Fails if any one of these five commands is unsupported. For example, if all AFS
            // commands are supported but GetPackageCapabilitiesV1 is not, it still throws. The
            // error is logged first only when a log exists.
            if (!afsSubservice.GetVersionV1.IsSupported ||
                !afsSubservice.GetAttributesV1.IsSupported ||
                !afsSubservice.GetDirectoryV1.IsSupported ||
                !deviceSubservice.DeviceFirmwareUpdate.RequestV1.IsSupported ||
                !deviceSubservice.DeviceFirmwareUpdate.GetPackageCapabilitiesV1.IsSupported)
            {
                context.Log?.LogMessage(
                    $"{typeof(DeviceFirmwareUpdateAgentFeatureFactory)}",
                    LogLevel.Error,
                    $@"Piccolo AFS commands to get the AFS version and file attributes were not available.");

                throw new InvalidOperationException("Piccolo AFS commands to get the AFS version and file attributes were not available.");
            }

            // WriteParcelV1 is passed positionally; WriteParcelAsyncV1 is the optional async
            // parcel write.
            var agentFactory = new DeviceFirmwareUpdateAgentFactory(agentStatusReaderEventDecoder,
                deviceSubservice.DeviceFirmwareUpdate.RequestV1, deviceSubservice.DeviceFirmwareUpdate.WriteParcelV1,
                deviceSubservice.EventNotification.SubscribeV1,
                protocol.PacketTransport, commandProcessor,
                nonvolatileMemoryMapFactory, packageAssetsProvider,
                afsSubservice.GetDirectoryV1, deviceSubservice.DeviceFirmwareUpdate.GetPackageCapabilitiesV1,
                getProtocolVersionCommand,
                deviceConnection,
                context.Log!.BindCategory("DFU"),
                getFirmwareVersionCommand,
                getDeviceInformationCommand,
                afsSubservice.GetVersionV1, afsSubservice.GetAttributesV1,
                protocol.Services.Programming.Device.DeviceFirmwareUpdate.GetScriptCapabilitiesV1,
                productUpdateDataProvider,
                directoryService: context.DirectoryService,
                optionalAsyncWriteParcelCommand: deviceSubservice.DeviceFirmwareUpdate.WriteParcelAsyncV1,
                readImageSegmentLogFileCommand: afsReadImageSegmentLogV1Command, readDfuNonvolatileMemoryChecksumCommandFactory: hashNvmBlockV1,
                readDfuPackageControlParcelFilesCommand: afsReadPackageCommand);

            return agentFactory;
        }

        /// <summary>
        /// Does not stop at the first problem. Each missing prerequisite adds its own line, so one
        /// log entry lists every reason.
        /// </summary>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            var stringBuilder = new StringBuilder();
            // A non-Piccolo context skips all other checks and gets a single line.
            if (context.IsPiccolo)
            {
                AppendInfoIfMissingCommands(stringBuilder,
                    context.FirmwareProtocol!,
                    GetRequiredCommands());

                // The `is false` check adds a line when the parameter is absent.
                if (context.AvailableParameters.Contains(ParameterSetStyleIdentifier) is false)
                {
                    stringBuilder.AppendLine(
                        $"{ComponentType} requires parameter {ParameterSetStyleIdentifier} be available.");
                }
                
                // Because of the `?.` chain, a missing Protocol or VirtualCommands counts the same
                // as a missing decoder.
                if (context.Piccolo.Protocol?.VirtualCommands?.DfuAgentStatusReaderAndEventDecoder is null)
                {
                    stringBuilder.AppendLine(
                        $"{ComponentType} requires {typeof(IDfuPackageAgentStatusReaderEventDecoder)} to be available.");
                }
            }
            else
            {
                stringBuilder.AppendLine("DFU requires a Piccolo protocol.");
            }

            // An empty builder means nothing was reported, so the component is supported and
            // nothing is logged.
            if (stringBuilder.Length <= 0)
            {
                return true;
            }

            // Uses Logger.Common when the context has no log, so the reasons are still written, at
            // Info level.
            var logger = context.Log?.BindCategory(ComponentType) ?? Logger.Common().BindCategory(ComponentType);

            logger.Info(stringBuilder.ToString());

            return false;
        }

        /// <summary>
        /// These command types are checked against the firmware protocol. A new array is built on
        /// each call.
        /// </summary>
        private static Type[] GetRequiredCommands()
        {
            return new[]
            {
                typeof(IPiccoloCommandProcessor),
                typeof(IMemoryBankPropertyProvider),
            };
        }
    }
}
