/*
 * Holds the objects the logical parameter access is built from: the device protocol, the firmware
 * metadata provider, the value-translator factory, the element definition storage and the
 * interface version. The constructor checks every argument, stores it, and looks up the firmware
 * metadata for the given version once. Every property is get-only, so the whole set stays fixed
 * after construction.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <inheritdoc />
    public class LogicalParameterAccessConfiguration : ILogicalParameterAccessConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalParameterAccessConfiguration"/> class.
        /// </summary>
        /// <param name="protocol">The protocol object with which parameters are read from and written to.</param>
        /// <param name="metadataProvider">The metadata provider.</param>
        /// <param name="valueTranslatorFactory">The value translation component factory.</param>
        /// <param name="elementDefinitionStorage">The element definition storage object.</param>
        /// <param name="logicalParameterInterfaceVersion">Specifies the target firmware/protocol for the definitions.</param>
        public LogicalParameterAccessConfiguration(IProtocol protocol,
                                                    ILogicalFirmwareMetadataProvider metadataProvider,
                                                    ComponentFactory<InstrumentValueTranslatorCreationContext> valueTranslatorFactory,
                                                    IElementDefinitionStorage elementDefinitionStorage,
                                                    ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // These three arguments are only checked here; the values that ThrowIfNull returns are
            // discarded, and the fields are set further down. All checks run before any property
            // is set or the provider is called.
            protocol.ThrowIfNull(nameof(protocol));
            metadataProvider.ThrowIfNull(nameof(metadataProvider));
            valueTranslatorFactory.ThrowIfNull(nameof(valueTranslatorFactory));

            // For these two arguments, the value that passes the check is the one stored.
            ElementDefinitions = elementDefinitionStorage.ThrowIfNull(nameof(elementDefinitionStorage));
            LogicalParameterInterfaceVersion = logicalParameterInterfaceVersion.ThrowIfNull(nameof(logicalParameterInterfaceVersion));

            Protocol = protocol;
            FirmwareMetadataProvider = metadataProvider;
            ValueTranslatorFactory = valueTranslatorFactory;
            // The metadata is looked up once, here, after the version has been checked, so the
            // provider never gets a null version. FirmwareMetadata then keeps that result, even if
            // the provider would later answer differently.
            FirmwareMetadata = metadataProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion);
        }

        /// <inheritdoc />
        public IProtocol Protocol { get; }

        /// <inheritdoc />
        public ILogicalFirmwareMetadataProvider FirmwareMetadataProvider { get; }

        /// <inheritdoc />
        public ILogicalFirmwareMetadata FirmwareMetadata { get; }

        /// <inheritdoc />
        public ComponentFactory<InstrumentValueTranslatorCreationContext> ValueTranslatorFactory { get; }

        /// <inheritdoc />
        public IElementDefinitionStorage ElementDefinitions { get; }

        /// <inheritdoc />
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
    }
}
