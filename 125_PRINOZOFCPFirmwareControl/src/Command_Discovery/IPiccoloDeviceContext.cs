/*
 * Describes the Piccolo-only part of a device context: logical firmware metadata and its provider,
 * the Piccolo protocol view and the logical parameter interface version, all read-only.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public interface IPiccoloDeviceContext
    {
        ILogicalFirmwareMetadataProvider MetadataProvider { get; }
        ILogicalFirmwareMetadata FirmwareMetadata { get; }
        IPiccoloProtocol Protocol { get; }
        ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
    }
}
