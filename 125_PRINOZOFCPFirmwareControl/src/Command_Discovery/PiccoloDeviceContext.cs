/*
 * Immutable holder for the Piccolo-specific parts of a device context, filled once by
 * DeviceContext's Piccolo constructor. Each constructor argument passes through ThrowIfNull with
 * its own parameter name, and that call's result is what gets stored. No property has a setter, so
 * the values stay fixed for the lifetime of the context.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class PiccoloDeviceContext : IPiccoloDeviceContext
    {
        public PiccoloDeviceContext(ILogicalFirmwareMetadata logicalFirmwareMetadata, ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider, IPiccoloProtocol protocol, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // The checks run in the order listed, starting with logicalFirmwareMetadata, so the
            // first argument checked is reported by its own name.
            FirmwareMetadata = logicalFirmwareMetadata.ThrowIfNull(nameof(logicalFirmwareMetadata));
            MetadataProvider = logicalFirmwareMetadataProvider.ThrowIfNull(nameof(logicalFirmwareMetadataProvider));
            Protocol = protocol.ThrowIfNull(nameof(protocol));
            LogicalParameterInterfaceVersion = logicalParameterInterfaceVersion.ThrowIfNull(
                nameof(logicalParameterInterfaceVersion));
        }

        public ILogicalFirmwareMetadataProvider MetadataProvider { get; }
        public ILogicalFirmwareMetadata FirmwareMetadata { get; }
        public IPiccoloProtocol Protocol { get; }
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
    }
}
