/*
 * Builds the command container for one connected device. Each constructor makes a device context
 * from the protocol and the parameter and metadata sources. It then discovers component factories,
 * keeps those that report support for that context, and creates their components. The protocol
 * joins those components and the shared services into a dependency-resolving container, which is
 * kept in _components and returned by CreateCommandSet. SetModelAndAppendModelDependentComponents
 * later replaces that container with a larger one and calls ReinitializeCommandSet. Dispose
 * releases the container's disposable components, except those the protocol lists as its own, and
 * then the protocol.
 */
using System;
using System.IO;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.Common.EAModel;

namespace PRINOZO.FCP.FirmwareControl
{
    public class FirmwareControl : ComponentContainer, IFirmwareControl
    {
        public IProtocol Protocol => _protocol;
        /// <summary>
        /// Null whenever the protocol does not implement IPiccoloProtocol, because of the as cast.
        /// </summary>
        public IPiccoloProtocol Piccolo => Protocol as IPiccoloProtocol;

        private readonly IDeviceContext _deviceContext;
        private bool _disposed;
        /// <summary>
        /// Not readonly: SetModelAndAppendModelDependentComponents swaps in a new container after
        /// construction.
        /// </summary>
        private DependencyResolvingContainer _components;
        private readonly IProtocol _protocol;

        public FirmwareControl(
            IProtocol protocol,
            CommandDiscoveryMechanism commandDiscovery,
            IParameterMetadataProvider parameterProvider, 
            ParameterSerializerFactory serializationMode, 
            IFirmwareMetadataProvider ssiMetadataProvider,
            IWritableDataPath writableDataPath,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            FirmwareControlCreationData firmwareControlCreationData,
            RepositoryContainer dataAccess = null, 
            Logger logger = null, 
            IApplicationCache applicationCache = null, 
            IDirectoryService directoryService = null)
        {
            logger = logger ?? Logger.Common();
            // The device context gets the plain logger, while discovery and the components get
            // this category-bound one.
            var categorizedLogger = logger.BindCategory(this);
            // With no data access given, an empty repository container is used, so
            // CreateComponents can always call ToArray on it.
            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(), categorizedLogger);
            directoryService = directoryService ?? DirectoryService.Common;

            _deviceContext = new DeviceContext(protocol, parameterProvider, serializationMode, ssiMetadataProvider, parameterProvider.AvailablePresetIndices, firmwareConfigurationVersion, dataAccess, logger, directoryService);
            _components = CreateComponents(_deviceContext, protocol, commandDiscovery, parameterProvider, serializationMode, writableDataPath, firmwareControlCreationData,
                dataAccess, categorizedLogger, applicationCache, directoryService);
            // Assigned only after CreateComponents returns; CreateComponents takes the protocol as
            // an argument instead of reading this field.
            _protocol = protocol;
        }

        public FirmwareControl(
            IProtocol protocol,
            CommandDiscoveryMechanism commandDiscovery, 
            ILogicalParameterAccessAndConfiguration parameterProvider, 
            ParameterSerializerFactory serializationMode, 
            ILogicalFirmwareMetadataProvider piccoloMetadataProvider,
            IWritableDataPath writableDataPath, 
            FirmwarePlatform firmwarePlatform,
            FirmwareControlCreationData firmwareControlCreationData,
            RepositoryContainer dataAccess = null,
            Logger logger = null,
            IApplicationCache applicationCache = null,
            IDirectoryService directoryService = null)
        {
            logger = logger ?? Logger.Common();
            var categorizedLogger = logger.BindCategory(this);
            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(), categorizedLogger);
            directoryService = directoryService ?? DirectoryService.Common;

            // The logical interface version from the configuration selects which firmware metadata
            // is fetched, and it is also stored in the device context.
            var interfaceVersion = parameterProvider.Configuration.LogicalParameterInterfaceVersion;
            var firmwareMetadata = piccoloMetadataProvider.GetFirmwareMetadata(interfaceVersion);

            _deviceContext = new DeviceContext(protocol, parameterProvider, serializationMode, firmwareMetadata, piccoloMetadataProvider, parameterProvider.AvailablePresetIndices, firmwarePlatform, interfaceVersion, dataAccess, logger, directoryService);
            // The extra Configuration argument makes the logical access configuration one of the
            // container's components, which the other constructor does not add.
            _components = CreateComponents(_deviceContext, protocol, commandDiscovery, parameterProvider, serializationMode, writableDataPath, firmwareControlCreationData,
                dataAccess, categorizedLogger, applicationCache, directoryService, parameterProvider.Configuration);
            _protocol = protocol;
        }

        /// <summary>
        /// The order is: discover factories, split them by support for the device context, log the
        /// split, create the supported components, then append the shared services. All of it goes
        /// to the protocol's builder together with the data access repositories.
        /// </summary>
        private static DependencyResolvingContainer CreateComponents(
            IDeviceContext deviceContext,
            IProtocol protocol,
            CommandDiscoveryMechanism commandDiscovery,
            IParameterMetadataProvider parameterProvider, 
            ParameterSerializerFactory serializationMode, 
            IWritableDataPath writableDataPath,
            FirmwareControlCreationData firmwareControlCreationData,
            RepositoryContainer dataAccess,
            ICategorizedLogger categorizedLogger,
            IApplicationCache applicationCache,
            IDirectoryService directoryService,
            ILogicalParameterAccessConfiguration logicalParameterAccessConfiguration = null)
        {
            // The application cache gets its default here rather than in the constructors, so both
            // constructors get the same fallback.
            applicationCache = applicationCache ?? ApplicationCache.Common;
            categorizedLogger.Info("Building Firmware Control");
            // Handed to discovery so that a plugin type that fails to load is logged with its type
            // and the exception.
            Action<Type, Exception> handleLoadError = (t, ex) =>
            {
                categorizedLogger.Error($"Error loading firmware control plugin {t}", ex);
            };
            // GroupByBool splits the factories on IsComponentSupportedFor, so each factory lands
            // in exactly one of the two groups.
            var discoveredComponentsBySupport = commandDiscovery
                .AvailableComponents(handleLoadError)
                .GroupByBool(cf => cf.IsComponentSupportedFor(deviceContext));
            var supported = discoveredComponentsBySupport.TrueItems;
            var unsupported = discoveredComponentsBySupport.FalseItems;

            categorizedLogger.Info(commandDiscovery.GetSupportedFactoriesDescription(supported, unsupported));
            // The Concat chain is lazy, so CreateComponent runs only when ToArray is called at the
            // protocol call below, after the support summary has been logged.
            var deviceComponentObjects = supported
                .Select(factory => factory.CreateComponent(deviceContext))
                .Concat(new object[] {
                    parameterProvider,
                    serializationMode,
                    applicationCache,
                    writableDataPath,
                    directoryService,
                });

            // Appended only when given, so no null entry is added to the component list here.
            if (logicalParameterAccessConfiguration != null)
            {
                deviceComponentObjects = deviceComponentObjects.Concat(new object[]
                {
                    logicalParameterAccessConfiguration
                });
            }

            // Adding the creation data itself lets components resolve it as a dependency, and it
            // is skipped when null.
            if (firmwareControlCreationData != null)
            {
                deviceComponentObjects = deviceComponentObjects.Concat(new object[]
                {
                    firmwareControlCreationData
                });
            }

            // Data access repositories are passed as a separate array, apart from the device
            // components.
            return protocol.BuildDependentCommandSet(
                    deviceComponentObjects.ToArray(),
                    categorizedLogger,
                    dataAccess.ToArray());
        }

        /// <summary>
        /// Wraps the existing device context in a model-dependent one and discovers factories for
        /// it. It then rebuilds the container from the new components, every component of the
        /// current container, the model and the collection-limited commands. When no discovery
        /// mechanism is given, assemblies matching "*FirmwareServices*.dll" are searched in all
        /// subdirectories.
        /// </summary>
        public void SetModelAndAppendModelDependentComponents(IElectroAcousticModel eaModel, ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null)
        {
            var modelDependentDeviceContext = new ModelDependentDeviceContext(_deviceContext);
            var componentDiscovery = modelDependentComponentDiscoveryMechanism ?? new ReflectionComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext>(false, null, "*FirmwareServices*.dll", SearchOption.AllDirectories, null);

            // Log lines from this step are bound to the model's category instead of the firmware
            // control's.
            var categorizedLogger = modelDependentDeviceContext.Log.BindCategory(eaModel);
            categorizedLogger.Info("Searching for Factories for Model Dependent Device components");

            Action<Type, Exception> handleLoadError = (t, ex) =>
                {
                    categorizedLogger.Error($"Error loading Model Dependent Device Factory: {t}", ex);
                };

            var discoveredComponentsBySupport = componentDiscovery
                .AvailableComponents(handleLoadError)
                .GroupByBool(cf => cf.IsComponentSupportedFor(modelDependentDeviceContext));

            // Materialized once, so the summary log and the component creation below read the same
            // factories.
            var supported = discoveredComponentsBySupport.TrueItems.ToArray();
            var unsupported = discoveredComponentsBySupport.FalseItems;

            categorizedLogger.Info(componentDiscovery.GetSupportedFactoriesDescription(supported, unsupported));

            // The current container is enumerated as a source of objects, so every component
            // already built is carried into the new container.
            var deviceComponentObjects = supported.Select(factory => factory.CreateComponent(modelDependentDeviceContext))
                .Concat(_components)
                .Concat(new object[]     
                {
                    eaModel
                });

            // Only commands from the firmware protocol's list that pass IsCollectionLimitedCommand
            // are added.
            var commandsWithLimits = modelDependentDeviceContext.FirmwareProtocol.GetCommandList().Where(cmd => cmd.IsCollectionLimitedCommand());
            // ToList forces the model-dependent components to be created here, before the new
            // container is built.
            deviceComponentObjects = deviceComponentObjects.Concat(commandsWithLimits).ToList();

            // The predicate is false for exactly the collection-limited commands appended just
            // above, and the model context's log is given as the second object list.
            _components = new DependencyResolvingContainer(
                deviceComponentObjects,
                new object[] { modelDependentDeviceContext.Log },
                availabilityPredicate: cmd => !cmd.IsCollectionLimitedCommand(),
                categorizedLogger: categorizedLogger);

            // This must follow the assignment, because the base reads the set through
            // CreateCommandSet, which returns _components.
            ReinitializeCommandSet();
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            return _components;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before any component is disposed, so a repeated or nested call
            // returns at once.
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                // Components the protocol reports are excluded, and Except also yields each
                // remaining component only once. The protocol itself is disposed after the loop if
                // it implements IDisposable.
                var protocolDisposables = _protocol?.GetComponentsOfType<IDisposable>();

                foreach (var disposable in GetComponentsOfType<IDisposable>().Except(protocolDisposables ?? Array.Empty<IDisposable>()))
                {
                    disposable.Dispose();
                }

                (_protocol as IDisposable)?.Dispose();
            }
        }
    }
}
