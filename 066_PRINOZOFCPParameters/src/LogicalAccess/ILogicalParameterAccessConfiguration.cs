/*
 * Exposes, read only, everything a logical parameter access was built from, from the transport
 * protocol to the translator factory and the element definitions.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// What a logical parameter access was built from: the device's protocol and its logical
    /// parameter interface.
    /// </summary>
    public interface ILogicalParameterAccessConfiguration
    {
        IProtocol Protocol { get; }

        ILogicalFirmwareMetadataProvider FirmwareMetadataProvider { get; }

        ILogicalFirmwareMetadata FirmwareMetadata { get; }

        ComponentFactory<InstrumentValueTranslatorCreationContext> ValueTranslatorFactory { get; }

        IElementDefinitionStorage ElementDefinitions { get; }

        ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
    }

    /// <summary>
    /// Pairs a digital parameter access with the configuration it was built from, so code holding
    /// only the access can reach its protocol and metadata.
    /// </summary>
    public interface ILogicalParameterAccessAndConfiguration : IDigitalParameterAccess
    {
        ILogicalParameterAccessConfiguration Configuration { get; }
    }
}
