using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.Utilities;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Builds the logical parameter access of a device, as the firmware control factory asks for it: the
    /// element definitions of the device's interface version, the reader and writer over the protocol's
    /// logical parameter commands (the compressed ones when compressed communication is enabled), the cache
    /// between them and the custom translations the discovery mechanisms find.
    /// </summary>
    public class LogicalParameterAccessFactory : ILogicalParameterAccessFactory
    {
        public Task<ILogicalParameterAccessAndConfiguration> CreateParameterAccessAsync(
            IProtocol protocol,
            ILogicalFirmwareMetadataProvider metadataProvider,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            ICategorizedLogger logger,
            bool useParameterDefinitionCache,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            string assemblyDirectory,
            bool enableCompressedCommunication,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism)
        {
            protocol.ThrowIfNull(nameof(protocol));
            metadataProvider.ThrowIfNull(nameof(metadataProvider));
            logicalParameterInterfaceVersion.ThrowIfNull(nameof(logicalParameterInterfaceVersion));
            logger.ThrowIfNull(nameof(logger));

            // The definition state is cached under this factory's name only when asked for.
            var definitions = new ElementDefinitionStorage(
                new FirmwareDefinitionStateFactory(metadataProvider, new ElementDefinitionFactory(ListConverter.Common), 1, 0, ApplicationCache.Common),
                logicalParameterInterfaceVersion,
                useParameterDefinitionCache ? nameof(LogicalParameterAccessFactory) : null);
            ILogicalParameterCodec codec = enableCompressedCommunication
                ? new CompressedLogicalParameterCodec(logger.ParentLogger)
                : new NonCompressedLogicalParameterCodec(logger.ParentLogger);
            var reader = (enableCompressedCommunication ? LogicalParameterReaderFactory.CompressedVersion : LogicalParameterReaderFactory.NonCompressedVersion)
                .CreateLogicalParameterReader(protocol, logger.ParentLogger);
            var writer = (enableCompressedCommunication ? LogicalParameterWriterFactory.CompressedVersion : LogicalParameterWriterFactory.NonCompressedVersion)
                .CreateLogicalParameterWriter(protocol, logger.ParentLogger);
            var contextProperties = new ContextPropertyProvider(metadataProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion));
            var parameterCache = new ParameterCache(new LogicalElementAccess(reader, writer, definitions, contextProperties, codec), contextProperties, definitions);

            var valueTranslatorFactory = new InstrumentValueTranslatorFactory(assemblyDirectory, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism);
            var customTranslations = (IInstrumentValueTranslator)valueTranslatorFactory.CreateComponent(new InstrumentValueTranslatorCreationContext(
                new CustomTranslatorDiscoveryContext(protocol, definitions, firmwareConfigurationVersion, onCommit => parameterCache.ParameterValuesCommittedToDevice += onCommit),
                new DelegateStructureTranslatorDiscoveryContext(definitions.ElementCount, () => definitions.AvailableSimpleParameterNames, true),
                logger));
            var configuration = new LogicalParameterAccessConfiguration(protocol, metadataProvider, valueTranslatorFactory, definitions, logicalParameterInterfaceVersion);

            return Task.FromResult<ILogicalParameterAccessAndConfiguration>(
                new LogicalParameterAccess(definitions, parameterCache, customTranslations, configuration, codec, logger));
        }
    }
}
