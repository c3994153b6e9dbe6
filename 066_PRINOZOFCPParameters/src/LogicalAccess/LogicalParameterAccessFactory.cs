using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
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
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Builds the cached logical parameter access of a device that speaks a logical parameter interface: element
    /// definitions from the firmware metadata, element access through the protocol's read and write commands, a
    /// parameter cache over it, and the custom translations found for the device.
    /// </summary>
    public class LogicalParameterAccessFactory : ILogicalParameterAccessFactory
    {
        private static LogicalParameterAccessFactory _common;

        /// <summary>
        /// Shared instance created on first access through LazyInit.
        /// </summary>
        public static ILogicalParameterAccessFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Compressed reads and writes are used when they are enabled and the protocol offers both commands; otherwise
        /// full-length reads and writes. Definitions are cached per interface version only when asked for.
        /// </summary>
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
            logger = logger ?? Logger.Common().BindCategory(typeof(LogicalParameterAccess));

            var definitions = new ElementDefinitionStorage(
                new FirmwareDefinitionStateFactory(metadataProvider, new ElementDefinitionFactory(ListConverter.Common), 1, 0),
                logicalParameterInterfaceVersion,
                useParameterDefinitionCache ? nameof(LogicalParameterAccess) : null);

            var useCompression = enableCompressedCommunication
                && protocol.GetComponentsOfType<IReadLogicalParametersCommandFactory>().Any(x => x.IsCompressedReadCommand)
                && protocol.GetComponentsOfType<IWriteLogicalParametersCommandFactory>().Any(x => x.IsCompressedWriteCommand);
            var readerFactory = useCompression ? LogicalParameterReaderFactory.CompressedVersion : LogicalParameterReaderFactory.NonCompressedVersion;
            var writerFactory = useCompression ? LogicalParameterWriterFactory.CompressedVersion : LogicalParameterWriterFactory.NonCompressedVersion;
            ILogicalParameterCodec codec = useCompression
                ? new CompressedLogicalParameterCodec(logger.ParentLogger)
                : new NonCompressedLogicalParameterCodec(logger.ParentLogger);

            var contextProperties = new ContextPropertyProvider(metadataProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion));
            var elementAccess = new LogicalElementAccess(
                readerFactory.CreateLogicalParameterReader(protocol, logger.ParentLogger),
                writerFactory.CreateLogicalParameterWriter(protocol, logger.ParentLogger),
                definitions,
                contextProperties,
                codec);
            var parameterCache = new ParameterCache(elementAccess, contextProperties, definitions);

            var valueTranslatorFactory = new InstrumentValueTranslatorFactory(
                assemblyDirectory,
                translatorFactoryDiscoveryMechanism,
                structureTranslatorFactoryDiscoveryMechanism);
            // The translators see the device's own names, before any translation, as the digital parameter access
            // offers them; custom translators that keep state are told when the cache commits to the device.
            var translatorContext = new InstrumentValueTranslatorCreationContext(
                new CustomTranslatorDiscoveryContext(protocol, definitions, firmwareConfigurationVersion,
                    onCommit => parameterCache.ParameterValuesCommittedToDevice += onCommit),
                new DelegateStructureTranslatorDiscoveryContext(definitions.ElementCount, () => definitions.AvailableSimpleParameterNames, true),
                logger);
            var customTranslations = (IInstrumentValueTranslator)valueTranslatorFactory.CreateComponent(translatorContext);

            var configuration = new LogicalParameterAccessConfiguration(protocol, metadataProvider, valueTranslatorFactory, definitions, logicalParameterInterfaceVersion);

            ILogicalParameterAccessAndConfiguration parameterAccess =
                new LogicalParameterAccess(definitions, parameterCache, customTranslations, configuration, codec, logger);
            return Task.FromResult(parameterAccess);
        }
    }
}
