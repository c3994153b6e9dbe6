/*
 * Builds a Piccolo protocol object for one device connection, wired or BLE, by combining a packet
 * transport, a command processor and generated services into groups of commands. Both public
 * constructors chain to the private one. It checks its inputs and then creates, in this order, the
 * packet factory, the cacheable command registry, the generated Services, the VirtualCommands
 * built on them, the event subscription manager and the list of 17 capability-reading factories.
 * Three Create overrides hand out the public objects, the private objects and the 17
 * capability-constrained containers. Each container builder collects command factories and
 * commands under one CapabilityType, together with the capability factory for that type. Some
 * objects made along the way are kept in fields so Dispose can release them with the subscription
 * manager, the registry and, when allowed, the packet transport: three cached commands and, for
 * BLE only, the modality stream reader factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters.MemoryModel;

    using FCP.Programmers;
    using FCP.Programmers.Connection;
    using FCP.Protocols.Piccolo.Capabilities;
    using FCP.Protocols.Piccolo.Commands;
    using FCP.Protocols.Piccolo.Commands.Implementations;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.IntertialMeasurementUnit;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.ReceiverInCanal;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.System;
    using FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface;
    using FCP.Protocols.Piccolo.Commands.Implementations.LPI;
    using FCP.Protocols.Piccolo.Commands.Implementations.RealTime;
    using FCP.Protocols.Piccolo.Commands.RealTime;
    using FCP.Protocols.Piccolo.Factories;
    using FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
    using FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
    using FCP.Protocols.Piccolo.Factories.Implementations;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.ReceiverInCanal;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.System;
    using FCP.Protocols.Piccolo.Factories.Implementations.Device.UserInterface;
    using FCP.Protocols.Piccolo.Factories.Implementations.LPI;
    using FCP.Protocols.Piccolo.Factories.Implementations.RealTime;
    using FCP.Protocols.Piccolo.Factories.LPI;
    using FCP.Protocols.Piccolo.Factories.RealTime;
    using FCP.Protocols.Piccolo.Generated;

    /// <summary>
    ///     Implementation of the Piccolo Communications Protocol.
    /// </summary>
    public sealed class LamarrProtocol : PiccoloProtocol
    {
        /// <summary>
        ///     The maximum programming service payload size.
        /// </summary>
        public const int ProgrammingServiceMaxPayloadSize = 493;

        /// <summary>
        /// The wired or BLE connection this protocol serves. It is placed in the public command set
        /// and bound into the cacheable command registry and the subscription manager. Tests of `is
        /// IBleDeviceConnection` on it decide whether the modality stream reader factory is made
        /// and what the exception service is told.
        /// </summary>
        private readonly IDeviceConnection _deviceConnection;
        /// <summary>
        /// Built once in the constructor from MaxPayloadPerServiceSizes and the programming payload
        /// limit. It is handed out only through the private command set.
        /// </summary>
        private readonly PacketFactory _packetFactory;
        /// <summary>
        /// Categorized logger passed to every container builder and to several factories and
        /// commands. Its ParentLogger is used to derive a separate category for the subscription
        /// manager.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Transport shared by the subscription manager, the modality stream reader factory and
        /// both command sets. Dispose releases it only when _shouldDisposePacketTransport is true.
        /// </summary>
        private readonly IPacketTransport _packetTransport;
        private readonly Version _protocolVersion;
        /// <summary>
        /// Built from the generated event notification SubscribeV1 call, the transport and the
        /// connection. It is exposed as SubscriptionManager and disposed with the protocol.
        /// </summary>
        private readonly EnsSubscriptionManager _subscriptionManager;
        /// <summary>
        /// The 17 capability-reading factories shared by all container builders. Each builder picks
        /// its own factory by CapabilityType using Single, so exactly one entry per looked-up type
        /// must be present or the builder throws InvalidOperationException.
        /// </summary>
        private readonly IReadOnlyList<ICapabilitiesCommandFactory> _capabilityCommandFactories;
        /// <summary>
        /// Registry bound to the device connection and passed into the generated services. Dispose
        /// releases it after the other owned objects.
        /// </summary>
        private readonly CacheableCommandRegistry _cacheableCommandRegistry;
        // Command caches
        private ReadDeviceFirmwareVersionCommand _readDeviceFirmwareVersionCommand;
        /// <summary>
        /// This field and the two around it stay null until a container builder fills them:
        /// CreateDeviceContainer sets the firmware version and fitting compatibility commands, and
        /// CreateParameterInterfaceContainer sets the parameter interface version command. Dispose
        /// copes with the null case through ?. calls.
        /// </summary>
        private ReadDeviceFittingCompatibilityInformationCommand _readDeviceFittingCompatibilityInformationCommand;
        /// <summary>
        /// Assigned in CreateParameterInterfaceContainer. Each later call of that builder replaces
        /// the instance held here, so Dispose releases only the most recent one.
        /// </summary>
        private ReadDeviceParameterInterfaceVersionCommand _readDeviceParameterInterfaceVersionCommand;

        /// <summary>
        /// Set at the end of Dispose whether or not disposing is true, so any second call returns
        /// at once instead of disposing the same objects again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Created only for BLE connections, inside CreatePublicCommandSet. It stays null for wired
        /// connections, and Dispose handles that with ?..
        /// </summary>
        private ModalityStreamReaderFactory _modalityStreamReaderFactory;

        /// <summary>
        /// Defaults to true, so the wired constructor always lets Dispose release the transport.
        /// Only the BLE constructor can change it, and as a readonly field it cannot change after
        /// construction.
        /// </summary>
        private readonly bool _shouldDisposePacketTransport = true;

        /// <summary>
        ///     Public constructor for device communication over BLE
        /// </summary>
        /// <param name="bleDeviceConnection"> Ble device connection </param>
        /// <param name="protocolVersion"> FCP protocol version implemented </param>
        /// <param name="packetTransport"> Ble packet transport </param>
        /// <param name="shouldDisposePacketTransport"> should the protocol dispose the packet transport </param>
        /// <param name="commandProcessor"> Command Processor </param>
        /// <param name="capabilities"> Capabilities Command Set populated by CapabilitySetPopulator </param>
        /// <param name="logger"> Logger </param>
        public LamarrProtocol(
                              IBleDeviceConnection bleDeviceConnection,
                              Version protocolVersion,
                              IPacketTransport packetTransport,
                              bool shouldDisposePacketTransport,
                              IPiccoloCommandProcessor commandProcessor,
                              IPiccoloCommandCapabilities capabilities,
                              ICategorizedLogger logger)
            : this(bleDeviceConnection, false, protocolVersion, packetTransport, commandProcessor, capabilities, logger)
        {
            // Runs after the chained private constructor has finished and replaces the default of
            // true. A BLE caller passing false keeps ownership of the transport, and Dispose then
            // never calls its Dispose.
            _shouldDisposePacketTransport = shouldDisposePacketTransport;
        }

        /// <summary>
        ///     Public constructor used for wired device communication.
        /// </summary>
        /// <param name="wiredDeviceConnection"> Wired device connection </param>
        /// <param name="protocolVersion"> FCP protocol version implemented </param>
        /// <param name="packetTransport"> wired packet transport </param>
        /// <param name="commandProcessor"> Command Processor </param>
        /// <param name="capabilities"> Capabilities Command Set populated by CapabilitySetPopulator </param>
        /// <param name="logger"> Logger </param>
        public LamarrProtocol(
                              IWiredDeviceConnection wiredDeviceConnection,
                              Version protocolVersion,
                              IPacketTransport packetTransport,
                              IPiccoloCommandProcessor commandProcessor,
                              IPiccoloCommandCapabilities capabilities,
                              ICategorizedLogger logger)
            : this(wiredDeviceConnection, true, protocolVersion, packetTransport, commandProcessor, capabilities, logger) { }

        /// <summary>Gets the device's memory banks ID and page size.</summary>
        /// <value>The memory bank properties.</value>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; } =
            new Dictionary<MemoryIdentifier, MemoryProperties>
            {
                [MemoryIdentifier.EzairoXMemory] = new MemoryProperties(0, 3),
                [MemoryIdentifier.EzairoYMemory] = new MemoryProperties(1, 3),
                [MemoryIdentifier.EzairoPMemory] = new MemoryProperties(2, 4),
                [MemoryIdentifier.EzairoEeprom] = new MemoryProperties(3, 1),
                [MemoryIdentifier.EzairoFlash] = new MemoryProperties(4, 1),
                [MemoryIdentifier.EzairoCm3] = new MemoryProperties(5, 1),
                [MemoryIdentifier.BleRadioNonVolatile] = new MemoryProperties(6, 1),
                [MemoryIdentifier.BleRadioRam] = new MemoryProperties(7, 1),
                [MemoryIdentifier.NfmiRadioNonVolatile] = new MemoryProperties(8, 4),
                [MemoryIdentifier.BleRadioNonVolatileRecord] = new MemoryProperties(9, 1),
                [MemoryIdentifier.ReceiverNonVolatile] = new MemoryProperties(10, 1),
            };

        /// <summary>
        ///     Maximum payload size allowed per service.
        /// </summary>
        public static readonly IReadOnlyDictionary<PiccoloServiceType, int> MaxPayloadPerServiceSizes =
            new Dictionary<PiccoloServiceType, int>
            {
                [PiccoloServiceType.Programming] = ProgrammingServiceMaxPayloadSize,
                [PiccoloServiceType.Supervisor] = 4,
            };

        /// <summary>
        /// Supported service priorities.
        /// </summary>
        public static readonly IReadOnlyList<PiccoloServiceType> SupportedServicePriorities = new[]
        {
            PiccoloServiceType.Supervisor, // 1st Priority
            PiccoloServiceType.RealTime, // 2nd Priority
            PiccoloServiceType.Programming, // 3rd Priority
            PiccoloServiceType.LegacySsi, // 4th Priority
            PiccoloServiceType.EventNotification, // 5th Priority
        };

        /// <summary>
        ///     The memory spaces dictionary.
        /// </summary>
        private static Dictionary<int, MemoryIdentifier> _memorySpacesDictionary = new Dictionary<int, MemoryIdentifier>
        {
            [0] = MemoryIdentifier.EzairoXMemory,
            [1] = MemoryIdentifier.EzairoYMemory,
            [2] = MemoryIdentifier.EzairoPMemory,
            [3] = MemoryIdentifier.EzairoEeprom,
            [4] = MemoryIdentifier.EzairoFlash,
            [5] = MemoryIdentifier.EzairoCm3,
            [6] = MemoryIdentifier.BleRadioNonVolatile,
            [7] = MemoryIdentifier.BleRadioRam,
            [8] = MemoryIdentifier.NfmiRadioNonVolatile,
            [9] = MemoryIdentifier.BleRadioNonVolatileRecord,
            [10] = MemoryIdentifier.ReceiverNonVolatile,
        };

        /// <summary>
        ///     Private constructor used for setting device connection, packet transport and command processor
        /// </summary>
        /// <param name="deviceConnection"> Device connection </param>
        /// <param name="isWiredDeviceConnection"> is the device connection wired? </param>
        /// <param name="protocolVersion"> FCP protocol version implemented </param>
        /// <param name="packetTransport"> Packet Transport </param>
        /// <param name="commandProcessor"> Command processor for creating and running commands </param>
        /// <param name="capabilities">   Capabilities Populated by CapabilitySetPopulator </param>
        /// <param name="logger"> Logger </param>
        private LamarrProtocol(
                               IDeviceConnection deviceConnection,
                               bool isWiredDeviceConnection,
                               Version protocolVersion,
                               IPacketTransport packetTransport,
                               IPiccoloCommandProcessor commandProcessor,
                               IPiccoloCommandCapabilities capabilities,
                               ICategorizedLogger logger)
            : base(isWiredDeviceConnection)
        {
            // Connection, version, transport and logger each pass through ThrowIfNull, and its
            // return value is what gets stored. These fields must be set before anything below
            // reads them, because the PacketTransport and Logger properties simply return them.
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
            _protocolVersion = protocolVersion.ThrowIfNull(nameof(protocolVersion));
            _packetTransport = packetTransport.ThrowIfNull(nameof(packetTransport));
            _logger = logger.ThrowIfNull(nameof(logger));

            // MaxPayloadPerServiceSizes has entries only for Programming (493) and Supervisor (4).
            // RealTime, LegacySsi and EventNotification are absent from it. The programming limit
            // of 493 is also passed as a separate argument.
            _packetFactory = new PacketFactory(MaxPayloadPerServiceSizes, ProgrammingServiceMaxPayloadSize);
            // Must be assigned before Services and VirtualCommands are built, since both receive
            // CommandProcessor. The container builders that inject it into commands also depend on
            // it.
            CommandProcessor =
                commandProcessor.ThrowIfNull(nameof(commandProcessor));
            // capabilities is only checked here and not stored in a field. It goes straight into
            // the generated services below.
            capabilities.ThrowIfNull(nameof(capabilities));

            // Created before Services so the generated services can receive it. Dispose releases
            // it as the last owned object.
            _cacheableCommandRegistry = new CacheableCommandRegistry(_deviceConnection);

            // Generated services
            Services = new PiccoloProtocolServices(
                _protocolVersion,
                CommandProcessor,
                capabilities,
                _cacheableCommandRegistry,
                _logger,
                ProgrammingServiceMaxPayloadSize);
            // Built from Services, so it must follow the Services assignment. Its Mute member is
            // later added to the public command set.
            VirtualCommands = new PiccoloVirtualCommands(Services, CommandProcessor);

            // Reads the PacketTransport property, which already returns the stored
            // _packetTransport, and the SubscribeV1 call from the just-built Services. The logger
            // gets its own category named after EnsSubscriptionManager through
            // ParentLogger.BindCategory. If ParentLogger is null, the ?. chain passes null
            // instead.
            _subscriptionManager = 
                new EnsSubscriptionManager(
                    Services.Programming.Device.EventNotification.SubscribeV1,
                    PacketTransport, 
                    _deviceConnection,
                    _logger?.ParentLogger?.BindCategory(nameof(EnsSubscriptionManager)));

            // The order of this list does not affect the builders, because Single with a
            // CapabilityType predicate returns the same match wherever it sits. Adding a second
            // factory that reports an already used CapabilityType makes that type's builder throw.
            _capabilityCommandFactories = new ICapabilitiesCommandFactory[]
            {
                new ReadAudioCapabilitiesCommandFactory(),
                new ReadDeviceCapabilitiesCommandFactory(),
                new ReadSystemCapabilitiesCommandFactory(),
                new ReadFileSystemCapabilitiesCommandFactory(),
                new ReadUserInterfaceCapabilitiesCommandFactory(),
                new ReadRadioFrequencyCapabilitiesCommandFactory(),
                new ReadParameterInterfaceCapabilitiesCommandFactory(),
                new ReadSupervisorCapabilitiesCommandFactory(),
                new ReceiverReadCapabilitiesCommandFactory(),
                new ReadNfmiCapabilitiesCommandFactory(),
                new ImuReadCapabilitiesCommandFactory(),
                new ReadEventNotificationServiceCapabilitiesCommandFactory(),
                new ReadDebugCapabilitiesCommandFactory(),
                new ReadEmergencyManagementCapabilitiesCommandFactory(),
                new ReadDeviceFirmwareUpgradeCapabilitiesCommandFactory(),
                new ReadRealTimeServiceCapabilitiesCommandFactory(),
                new ReadMultimodalCapabilitiesCommandFactory(),
            };
        }

        /// <summary>
        ///     Command Processor Entity used to run and create Piccolo Commands
        /// </summary>
        public override IPiccoloCommandProcessor CommandProcessor { get; }

        /// <summary>
        ///     Event subscription manager for receiving and dispatching event notifications.
        /// </summary>
        public override IEnsSubscriptionManager SubscriptionManager => _subscriptionManager;

        /// <summary>
        ///     Returns a container that provides generated APIs for programming
        /// </summary>
        public override IPiccoloProtocolServices Services { get; }

        /// <summary>
        /// Proper VirtualCommands
        /// </summary>
        public override IPiccoloVirtualCommands VirtualCommands { get; }

        /// <summary>
        ///     Packet transport instance property.
        /// </summary>
        public override IPacketTransport PacketTransport => _packetTransport;

        /// <summary>
        ///     The Logger for this Protocol instance.
        /// </summary>
        protected override ICategorizedLogger Logger => _logger;

        /// <summary>
        /// Protocol needs to release the subscription manager and others.
        /// </summary>
        /// <param name="disposing">Bool for inherited dispose pattern.</param>
        protected override void Dispose(bool disposing)
        {
            // Guard for repeated calls. _disposed is set at the end of the first call, so every
            // later call returns here without touching the owned objects.
            if (_disposed)
            {
                return;
            }

            // Owned objects are released only when disposing is true. A call with false just marks
            // the instance as disposed.
            if (disposing)
            {
                // Logs the device address when the connection implements IHasDeviceAddress.
                // Otherwise the ?. yields null and the interpolated message ends with an empty
                // address.
                Logger.Info($"Disposing protocol associated with device {(_deviceConnection as IHasDeviceAddress)?.DeviceAddress}");

                // Dispose the Piccolo commands
                _readDeviceFirmwareVersionCommand?.Dispose();
                // The cached commands are non-null only if CreateDeviceContainer or
                // CreateParameterInterfaceContainer has run, hence the ?. on each call. They are
                // released before the transport and the other services.
                _readDeviceFittingCompatibilityInformationCommand?.Dispose();
                _readDeviceParameterInterfaceVersionCommand?.Dispose();

                // True for every wired protocol and for a BLE protocol unless its constructor
                // received false. In that case the caller remains responsible for the transport.
                if (_shouldDisposePacketTransport)
                {
                    _packetTransport?.Dispose();
                }
                // The subscription manager is created in the private constructor on every
                // construction path. It is released after the transport it was given.
                _subscriptionManager?.Dispose();
                // Null for wired connections, and also for BLE until CreatePublicCommandSet has
                // created it.
                _modalityStreamReaderFactory?.Dispose();
                // Released after everything else in this branch, including the subscription
                // manager and the modality stream reader factory.
                _cacheableCommandRegistry?.Dispose();
            }

            // Set outside the disposing branch, so a call with disposing false also marks the
            // instance as disposed and blocks any later release of the owned objects.
            _disposed = true;
        }

        /// <summary>
        /// Create public command container.
        /// </summary>
        /// <returns>list of commands.</returns>
        protected override List<object> CreatePublicCommandSet()
        {
            // Wraps the generated GetAuthenticationChallengeV1 and AuthenticateV1 system calls
            // together with the command processor. The resulting single service object goes into
            // the public list under the name commandSet.
            var commandSet = new PiccoloAuthenticationService(
                CommandProcessor, 
                Services.Programming.Device.System.GetAuthenticationChallengeV1, 
                Services.Programming.Device.System.AuthenticateV1);
            // The first argument tells the service whether the connection is BLE. The rest are
            // generated calls: uptime, parameter lookup by ID, the Afs exception log, BLE fault
            // log and exception trace calls, and the RF ClearBleFaultLogV1 call alongside the Afs
            // one.
            var hearingAidExceptionService = new HearingAidExceptionService(
                _deviceConnection is IBleDeviceConnection, 
                CommandProcessor,
                Services.Programming.Device.System.GetUpTimeV1,
                Services.Programming.Lpi.GetParameterById,
                Services.Programming.Afs.ReadExceptionLogV1,
                Services.Programming.Afs.ReadBleFaultLogV1,
                Services.Programming.Afs.EraseExceptionLogV1,
                Services.Programming.Afs.ClearBleFaultLogV1,
                Services.Programming.Device.RF.ClearBleFaultLogV1,
                Services.Programming.Afs.ReadExceptionTraceV1);
            // The public list starts with the raw connection, transport and processor. Next come
            // providers built over Services.Capabilities and MemoryBankProperties, then the
            // authentication and exception services and the Mute virtual command. More items are
            // appended below.
            var publicCommandsList = new List<object>
            {
                _deviceConnection,
                _packetTransport,
                CommandProcessor,
                new CommandAvailabilityProvider(Services.Capabilities),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                commandSet,
                hearingAidExceptionService,
                VirtualCommands.Mute,
            };
            // Only BLE connections get a modality stream reader factory. For a wired connection
            // the field stays null and the public list has no such entry.
            if (_deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                // Stored in a field and not just added to the list, so Dispose can release it. It
                // is built from the BLE connection, the transport, the Multimodal V1 capability
                // query and the V2 start and stop record requests.
                _modalityStreamReaderFactory = new ModalityStreamReaderFactory(
                    bleDeviceConnection,
                    _packetTransport,
                    Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1,
                    Services.Programming.Device.Multimodal.StartRecordsRequestV2,
                    Services.Programming.Device.Multimodal.StopRecordsRequestV2,
                    _logger);
                // Placed in the list after the fixed items and before the firmware update
                // confirmation, so its position in the list depends on the connection type.
                publicCommandsList.Add(_modalityStreamReaderFactory);
            }

            // These three are appended for both wired and BLE connections. Services and
            // VirtualCommands thus appear as whole objects, in addition to the Mute member and the
            // capability provider taken from them above.
            publicCommandsList.Add(new DeviceFirmwareUpdateImageConfirmation(_logger));
            publicCommandsList.Add(Services);
            publicCommandsList.Add(VirtualCommands);
            // A new list is built on every call. A repeated call also creates new authentication
            // and exception services and, for BLE, a new modality factory that replaces the one in
            // the field.
            return publicCommandsList;
        }

        /// <summary>
        /// Create capability constrained containers
        /// </summary>
        /// <returns>list of capability constrained containers.</returns>
        protected override IReadOnlyList<ICapabilityConstrainedContainer> CreateConstrainedContainers()
        {
            // Returns one container per CapabilityType, 17 in all, each built with the same logger
            // and factory list. CreateDeviceContainer and CreateParameterInterfaceContainer also
            // store fresh cached commands in fields, so calling this again changes what Dispose
            // will release.
            return new[]
            {
                CreateSupervisorContainer(_logger, _capabilityCommandFactories),
                CreateAudioContainer(_logger, _capabilityCommandFactories),
                CreateDeviceContainer(_logger, _capabilityCommandFactories),
                CreateSystemContainer(_logger, _capabilityCommandFactories),
                CreateFileSystemContainer(_logger, _capabilityCommandFactories),
                CreateUserInterfaceContainer(_logger, _capabilityCommandFactories),
                CreateRadioFrequencyContainer(_logger, _capabilityCommandFactories),
                CreateParameterInterfaceContainer(_logger, _capabilityCommandFactories),
                CreateReceiverContainer(_logger, _capabilityCommandFactories),
                CreateNfmiContainer(_logger, _capabilityCommandFactories),
                CreateImuContainer(_logger, _capabilityCommandFactories),
                CreateDebugContainer(_logger, _capabilityCommandFactories),
                CreateDeviceFirmwareUpgradeContainer(_logger, _capabilityCommandFactories),
                CreateEmergencyManagementContainer(_logger, _capabilityCommandFactories),
                CreateEventNotificationServiceContainer(_logger, _capabilityCommandFactories),
                CreateRealTimeServiceContainer(_logger, _capabilityCommandFactories),
                CreateMultimodalContainer(_logger, _capabilityCommandFactories),
            };
        }

        /// <summary>
        /// Create private command set.
        /// </summary>
        /// <returns>list of commands.</returns>
        protected override IList<object> CreatePrivateCommandSet()
        {
            // Internal objects not exposed publicly: the logger, the transport, the packet factory
            // from the constructor, and a new ChecksumGenerator created on each call.
            return new List<object>
            {
                _logger, 
                _packetTransport, 
                _packetFactory,
                new ChecksumGenerator()
            };
        }

        /// <summary>
        /// Create the supervisor service container.
        /// </summary>
        /// <param name="logger">A categorized logger.</param>
        /// <param name="capabilityFactories">Capability factories</param>
        /// <returns>A supervisor service container.</returns>
        private static ICapabilityConstrainedContainer CreateSupervisorContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Static because it reads nothing from the instance, unlike the other builders that
            // use CommandProcessor, Services or cached fields. It tags the Supervisor factories,
            // the Supervisor capability factory found by Single and the matching parameterless
            // commands with CapabilityType.Supervisor.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new SupervisorNoOperationCommandFactory(),
                    new SupervisorGetServiceStatusCommandFactory(),
                    new SupervisorResetServicesCommandFactory(),
                    new SupervisorGetServicesCommandFactory(),
                    new SupervisorGetServiceCapabilitiesCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Supervisor),
                    new SupervisorNoOperationCommand(),
                    new ReadSupervisorCapabilitiesCommand(),
                    new SupervisorGetServiceStatusCommand(),
                    new SupervisorResetServicesCommand(),
                    new SupervisorGetServicesCommand(),
                    new SupervisorGetServiceCapabilitiesCommand(),
                },
                CapabilityType.Supervisor,
                logger);
        }

        /// <summary>
        /// Builds the Device container. As a side effect it replaces two cached command fields that
        /// Dispose later releases, which is why it is an instance method.
        /// </summary>
        private ICapabilityConstrainedContainer CreateDeviceContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The V1 and V2 exception-status factories are kept in locals so the same instance is
            // listed in the container and also passed to its own command. The container and the
            // command therefore share one factory object.
            IReadDeviceExceptionStatusCommandFactory readDeviceExceptionStatusCommandFactoryV1 = new ReadDeviceExceptionStatusCommandFactoryV1();
            // The V2 factory follows the same sharing rule as V1. Both versions are registered
            // side by side, each with its own command.
            IReadDeviceExceptionStatusCommandFactory readDeviceExceptionStatusCommandFactoryV2 = new ReadDeviceExceptionStatusCommandFactoryV2();

            // Stored in fields before being placed in the container so that Dispose releases
            // exactly these instances. The fitting compatibility command on the next line follows
            // the same rule.
            _readDeviceFirmwareVersionCommand = new ReadDeviceFirmwareVersionCommand();
            _readDeviceFittingCompatibilityInformationCommand = new ReadDeviceFittingCompatibilityInformationCommand();

            // Apart from the two exception-status commands, every command here is parameterless.
            // Plain and V1a programming-mode requests are both registered. The capability factory
            // is the one Single finds for CapabilityType.Device.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new NoOperationCommandFactory(),
                    new ReadProtocolVersionCommandFactory(),
                    new ReadDeviceVersionInformationCommandFactory(),
                    readDeviceExceptionStatusCommandFactoryV1,
                    readDeviceExceptionStatusCommandFactoryV2,
                    new ReadDeviceFirmwareVersionCommandFactory(),
                    new ReadDeviceFittingCompatibilityInformationCommandFactory(),
                    new RequestProgrammingModeCommandFactory(),
                    new RequestProgrammingModeCommandFactoryV1a(),
                    new ReadDeviceStatusCommandFactory(),
                    new ReadDeviceInactiveFirmwareVersionCommandFactory(),
                    new ReadDeviceEnumCapabilitiesCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Device),
                    new NoOperationCommand(),
                    new ReadProtocolVersionCommand(),
                    new ReadDeviceVersionInformationCommand(),
                    new ReadDeviceExceptionStatusCommandV1(readDeviceExceptionStatusCommandFactoryV1),
                    new ReadDeviceExceptionStatusCommandV2(readDeviceExceptionStatusCommandFactoryV2),
                    _readDeviceFirmwareVersionCommand,
                    _readDeviceFittingCompatibilityInformationCommand,
                    new RequestProgrammingModeCommand(),
                    new RequestProgrammingModeCommandV1a(),
                    new ReadDeviceCapabilitiesCommand(),
                    new ReadDeviceStatusCommand(),
                    new ReadDeviceInactiveFirmwareVersionCommand(),
                    new ReadDeviceEnumCapabilitiesCommand(),
                },
                CapabilityType.Device,
                logger);
        }

        /// <summary>
        /// Builds the DeviceFirmwareUpgrade container. Each factory is kept in a local so the very
        /// same instance is both listed and injected, with CommandProcessor, into its command. All
        /// ten commands here are built this way.
        /// </summary>
        private ICapabilityConstrainedContainer CreateDeviceFirmwareUpgradeContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Single finds the DeviceFirmwareUpgrade capability factory and `as` casts it to the
            // specific interface. If that factory did not implement the interface, the local would
            // be null instead of an exception being thrown, and that null would reach
            // ReadDeviceFirmwareUpgradeCapabilitiesCommand.
            var deviceFirmwareUpgradeCapabilitiesCommandFactory = capabilityFactories
                .Single(x => x.CapabilityType == CapabilityType.DeviceFirmwareUpgrade)
                as IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory;

            // Each factory below is declared by its interface type, which is what the matching
            // command's constructor takes. The plain and V1a GetStatus factories are separate
            // objects with separate commands.
            IDeviceFirmwareUpgradeGetStatusCommandFactory deviceFirmwareUpgradeGetStatusCommandFactory =
                new DeviceFirmwareUpgradeGetStatusCommandFactory();

            IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a deviceFirmwareUpgradeGetStatusCommandFactoryV1a =
                new DeviceFirmwareUpgradeGetStatusCommandFactoryV1a();

            // Parcel writes have a synchronous and an async form. Each form has its own factory
            // instance and its own command.
            IDeviceFirmwareUpgradeWriteParcelCommandFactory deviceFirmwareUpgradeWriteParcelCommandFactory =
                new DeviceFirmwareUpgradeWriteParcelCommandFactory();

            IDeviceFirmwareUpgradeAsyncWriteParcelCommandFactory deviceFirmwareUpgradeAsyncWriteParcelCommandFactory =
                new DeviceFirmwareUpgradeAsyncWriteParcelCommandFactory();

            // The request-operation, package-information, package-capabilities and
            // script-capabilities factories that follow are all parameterless and are used the
            // same way.
            IDeviceFirmwareUpgradeRequestOperationCommandFactory deviceFirmwareUpgradeRequestOperationCommandFactory =
                new DeviceFirmwareUpgradeRequestOperationCommandFactory();

            IDeviceFirmwareUpgradeGetPackageInformationCommandFactory deviceFirmwareUpgradeGetPackageInformationCommandFactory =
                new DeviceFirmwareUpgradeGetPackageInformationCommandFactory();

            IDeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory =
                new DeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory();

            IDeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory =
                new DeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory();

            // The checksum factory receives the ID of each entry in MemoryBankProperties, cast to
            // int, taken from the table as it stands when this builder runs.
            IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory =
                new DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory(MemoryBankProperties.Values.Select(x=>(int)x.ID).AsReadOnlyCollection());

            // The capability factory is looked up again here with the same Single predicate over
            // the same list, so the container gets the same instance that was cast above.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.DeviceFirmwareUpgrade),
                    deviceFirmwareUpgradeWriteParcelCommandFactory,
                    deviceFirmwareUpgradeAsyncWriteParcelCommandFactory,
                    deviceFirmwareUpgradeGetStatusCommandFactory,
                    deviceFirmwareUpgradeGetStatusCommandFactoryV1a,
                    deviceFirmwareUpgradeRequestOperationCommandFactory,
                    deviceFirmwareUpgradeGetPackageInformationCommandFactory,
                    deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory,
                    deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory,
                    deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory,
                    new DeviceFirmwareUpgradeWriteParcelCommand(deviceFirmwareUpgradeWriteParcelCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeAsyncWriteParcelCommand(deviceFirmwareUpgradeAsyncWriteParcelCommandFactory, CommandProcessor),
                    new ReadDeviceFirmwareUpgradeCapabilitiesCommand(deviceFirmwareUpgradeCapabilitiesCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetStatusCommand(deviceFirmwareUpgradeGetStatusCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetStatusCommandV1a(deviceFirmwareUpgradeGetStatusCommandFactoryV1a, CommandProcessor),
                    new DeviceFirmwareUpgradeRequestOperationCommand(deviceFirmwareUpgradeRequestOperationCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetPackageInformationCommand(deviceFirmwareUpgradeGetPackageInformationCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetPackageCapabilitiesCommand(deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetScriptCapabilitiesCommand(deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory, CommandProcessor),
                    new DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand(deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory, CommandProcessor),
                },
                CapabilityType.DeviceFirmwareUpgrade,
                logger);
        }

        /// <summary>
        /// Builds the Debug container. Every factory and command here is created without arguments;
        /// only the capability factory comes from the shared list.
        /// </summary>
        private ICapabilityConstrainedContainer CreateDebugContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The eight Debug factories are listed before the capability factory, followed by nine
            // commands, including ReadDebugCapabilitiesCommand.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new DebugNoOperationCommandFactory(),
                    new DebugReadStatusCommandFactory(),
                    new DebugGetControlFlagsCommandFactory(),
                    new DebugSetControlFlagsCommandFactory(),
                    new DebugFilterQSpyObjectCommandFactory(),
                    new DebugSetQSpyRecordFilterCommandFactory(),
                    new DebugReadParameterInformationCommandFactory(),
                    new DebugReadEnumInformationCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Debug),
                    new DebugNoOperationCommand(),
                    new ReadDebugCapabilitiesCommand(),
                    new DebugReadStatusCommand(),
                    new DebugGetControlFlagsCommand(),
                    new DebugSetControlFlagsCommand(),
                    new DebugFilterQSpyObjectCommand(),
                    new DebugSetQSpyRecordFilterCommand(),
                    new DebugReadParameterInformationCommand(),
                    new DebugReadEnumInformationCommand(),
                },
                CapabilityType.Debug,
                logger);
        }

        /// <summary>
        /// Builds the container tagged CapabilityType.InertialMeasurementUnit. Nine parameterless
        /// Imu factories are matched by ten commands, including ReadImuCapabilitiesCommand.
        /// </summary>
        private ICapabilityConstrainedContainer CreateImuContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The capability factory is selected by the same CapabilityType that tags the
            // container, so the two must stay in step if either changes.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new ImuNoOperationCommandFactory(),
                    new ImuReadStatusCommandFactory(),
                    new ImuGetControlFlagsCommandFactory(),
                    new ImuSetControlFlagsCommandFactory(),
                    new ImuSetTestModeCommandFactory(),
                    new ImuReadTestModeDataCommandFactory(),
                    new ImuRefreshAutoSleepTimeoutCommandFactory(),
                    new StartImuSensorCommandFactory(),
                    new StopImuSensorCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.InertialMeasurementUnit),
                    new ImuNoOperationCommand(),
                    new ImuReadStatusCommand(),
                    new ImuGetControlFlagsCommand(),
                    new ImuSetControlFlagsCommand(),
                    new ImuSetTestModeCommand(),
                    new ImuReadTestModeDataCommand(),
                    new ImuRefreshAutoSleepTimeoutCommand(),
                    new ReadImuCapabilitiesCommand(),
                    new StartImuSensorCommand(),
                    new StopImuSensorCommand(),
                },
                CapabilityType.InertialMeasurementUnit,
                logger);
        }

        /// <summary>
        /// Builds the UserInterface container. It is an instance method because
        /// MicrophoneMuteToggleCommand needs the stored protocol version.
        /// </summary>
        private ICapabilityConstrainedContainer CreateUserInterfaceContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // MicrophoneMuteToggleCommand is the only entry here that takes an argument. The
            // PlayIndicator factory and command each come in a plain and a V2 form, while
            // ExecuteFeature is registered only as V2.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new UserInterfaceNoOperationCommandFactory(),
                    new UserInterfaceGetControlFlagsCommandFactory(),
                    new UserInterfaceSetControlFlagsCommandFactory(),
                    new UserInterfaceExecuteFeatureCommandFactoryV2(),
                    new UserInterfaceForceInputCommandFactory(),
                    new UserInterfacePlayIndicatorCommandFactory(),
                    new UserInterfacePlayIndicatorCommandFactoryV2(),
                    new UserInterfacePostEventCommandFactory(),
                    new UserInterfaceReadControlStateCommandFactory(),
                    new UserInterfaceReadStatusCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.UserInterface),
                    new UserInterfaceGetControlFlagsCommand(),
                    new UserInterfaceSetControlFlagsCommand(),
                    new UserInterfaceNoOperationCommand(),
                    new UserInterfaceExecuteFeatureCommandV2(),
                    new UserInterfaceForceInputCommand(),
                    new UserInterfacePlayIndicatorCommand(),
                    new UserInterfacePlayIndicatorCommandV2(),
                    new UserInterfaceEnqueueEventCommand(),
                    new UserInterfaceReadControlStateCommand(),
                    new ReadUserInterfaceCapabilitiesCommand(),
                    new UserInterfaceReadStatusCommand(),
                    new MicrophoneMuteToggleCommand(_protocolVersion),
                },
                CapabilityType.UserInterface,
                logger);
        }

        /// <summary>
        /// Builds the RadioFrequency container. The protocol version decides the flag given to the
        /// delete-association factory, and both special factories are shared with their commands.
        /// </summary>
        private ICapabilityConstrainedContainer CreateRadioFrequencyContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            var deleteAccessoryAssociationProtectedInformationIsRequired = _protocolVersion >= new Version("0.3.1.6");
            // The flag and the number 5 are passed straight to the factory, together with the
            // instance Logger. The factory is kept in a local because the delete-association
            // command at the end of the list is built around it.
            IRadioFrequencyDeleteAccessoryAssociationCommandFactory radioFrequencyDeleteAccessoryAssociationCommandFactory =
                new RadioFrequencyDeleteAccessoryAssociationCommandFactory(Logger, deleteAccessoryAssociationProtectedInformationIsRequired, 5);

            // Kept in a local for the same reason. RadioFrequencyClearBondKeysCommand receives
            // this instance together with CommandProcessor.
            IRadioFrequencyClearBondKeysCommandFactory radioFrequencyClearBondKeysCommandFactory =
                new RadioFrequencyClearBondKeysCommandFactory(Logger);

            // Every command in this list is parameterless except the delete-association and
            // clear-bond-keys commands at the end. The class names spell Iphone for the factories
            // and IPhone for the commands.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new RadioFrequencyNoOperationCommandFactory(),
                    new RadioFrequencyReadStatusCommandFactory(),
                    new RadioFrequencyGetControlFlagsCommandFactory(),
                    new RadioFrequencySetControlFlagsCommandFactory(),
                    new RadioFrequencyInjectMessageCommandFactory(),
                    new RadioFrequencyWriteMacAddressCommandFactory(),
                    new RadioFrequencyReadMacAddressCommandFactory(),
                    new RadioFrequencyWriteMadeForIphoneKeyCommandFactory(),
                    new RadioFrequencyVerifyMadeForIphoneKeyCommandFactory(),
                    new RadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory(),
                    radioFrequencyDeleteAccessoryAssociationCommandFactory,
                    radioFrequencyClearBondKeysCommandFactory,
                    new RadioFrequencySetHighSpeedModeCommandFactory(),
                    new RadioFrequencyExtendPairableModeCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.RadioFrequency),
                    new RadioFrequencyNoOperationCommand(),
                    new ReadRadioFrequencyCapabilitiesCommand(),
                    new RadioFrequencyReadStatusCommand(),
                    new RadioFrequencyGetControlFlagsCommand(),
                    new RadioFrequencySetControlFlagsCommand(),
                    new RadioFrequencyInjectMessageCommand(),
                    new RadioFrequencyWriteMacAddressCommand(),
                    new RadioFrequencyReadMacAddressCommand(),
                    new RadioFrequencyWriteMadeForIPhoneKeyCommand(),
                    new RadioFrequencyVerifyMadeForIPhoneKeyCommand(),
                    new RadioFrequencyWriteMadeForIPhoneCertificateLengthCommand(),
                    new RadioFrequencySetHighSpeedModeCommand(),
                    new RadioFrequencyExtendPairableModeCommand(),
                    new RadioFrequencyDeleteAccessoryAssociationCommand(
                        CommandProcessor,
                        radioFrequencyDeleteAccessoryAssociationCommandFactory),
                    new RadioFrequencyClearBondKeysCommand(
                        CommandProcessor,
                        radioFrequencyClearBondKeysCommandFactory),
                },
                CapabilityType.RadioFrequency,
                logger);
        }

        /// <summary>
        /// The smallest container: one factory, the RealTime capability factory and one command
        /// that reuses that factory instance with CommandProcessor.
        /// </summary>
        private ICapabilityConstrainedContainer CreateRealTimeServiceContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Declared by interface and kept in a local so the command on the next line is built
            // around the same factory instance that is listed beside it in the container.
            IRequestRealTimeServiceDataCommandFactory requestRealTimeServiceDataCommandFactory =
                new RequestRealTimeServiceDataCommandFactory();
            IRequestRealTimeServiceDataCommand requestRealTimeServiceDataCommand =
                new RequestRealTimeServiceDataCommand(requestRealTimeServiceDataCommandFactory, CommandProcessor);
            // Unlike most builders, the command factory here comes before the capability factory
            // and is followed by one command.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    requestRealTimeServiceDataCommandFactory,
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.RealTime),
                    requestRealTimeServiceDataCommand,
                },
                CapabilityType.RealTime,
                logger);
        }

        /// <summary>
        /// Builds the Receiver container from six parameterless factories, the Receiver capability
        /// factory and seven parameterless commands, including start and stop sensor commands.
        /// </summary>
        private ICapabilityConstrainedContainer CreateReceiverContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The capability factory is looked up with CapabilityType.Receiver, the same type the
            // container is tagged with.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new ReceiverNoOperationCommandFactory(),
                    new ReceiverReadStatusCommandFactory(),
                    new ReceiverGetControlFlagsCommandFactory(),
                    new ReceiverSetControlFlagsCommandFactory(),
                    new StartReceiverSensorCommandFactory(),
                    new StopReceiverSensorCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Receiver),
                    new ReceiverNoOperationCommand(),
                    new ReadReceiverCapabilitiesCommand(),
                    new ReceiverReadStatusCommand(),
                    new ReceiverGetControlFlagsCommand(),
                    new ReceiverSetControlFlagsCommand(),
                    new StartReceiverSensorCommand(),
                    new StopReceiverSensorCommand(),
                },
                CapabilityType.Receiver,
                logger);
        }

        /// <summary>
        /// Builds the System container, the largest list here. It is an instance method because two
        /// factories read MemoryBankProperties and the static memory-space table.
        /// </summary>
        private ICapabilityConstrainedContainer CreateSystemContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // SystemWriteMemoryCommandFactory gets the 493-byte programming limit and a provider
            // over MemoryBankProperties. SystemGetMemoryTargetsCommandFactory gets the static
            // table, which maps 0 to 10 to the same identifiers that MemoryBankProperties lists
            // with first arguments 0 to 10, so the two must change together.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new SystemNoOperationCommandFactory(),
                    new SystemReadStatusCommandFactory(),
                    new SystemGetControlFlagsCommandFactory(),
                    new SystemSetControlFlagsCommandFactory(),
                    new SystemRebootCommandFactory(),
                    new SystemResetCommandFactory(),
                    new SystemReinitializeCommandFactory(),
                    new SystemSetSubsystemCommandFactory(),
                    new SystemClearExceptionCommandFactory(),
                    new SystemReadProgrammingModeTimeoutCommandFactory(),
                    new SystemDelayCommandFactory(),
                    new SystemResetExecutionTimestampCommandFactory(),
                    new SystemReadExecutionTimestampCommandFactory(),
                    new SystemWriteMemoryCommandFactory(ProgrammingServiceMaxPayloadSize, new SuppliedMemoryBankPropertyProvider(MemoryBankProperties)),
                    new SystemGetMemoryTargetsCommandFactory(_memorySpacesDictionary),
                    new SystemReadMemoryCommandFactory(),
                    new SystemCheckMemoryCommandFactory(),
                    new SystemCopyMemoryCommandFactory(),
                    new SystemEraseMemoryCommandFactory(),
                    new SystemReadBatteryStatusCommandFactory(),
                    new SystemResetDataLogCommandFactory(),
                    new SystemWriteDeviceManufacturingDataCommandFactory(),
                    new SystemSetActivePartitionCommandFactory(),
                    new SystemReadUptimeCommandFactory(),
                    new SystemReadWicrosTransmitterBatteryStatusCommandFactory(),
                    new SystemEchoCommandFactory(),
                    new SystemAuthenticateCommandFactory(),
                    new SystemGetAuthenticationChallengeCommandFactory(),
                    new SystemPowerOffCommandFactory(),
                    new SystemSetTestModeV1CommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.System),
                    new SystemNoOperationCommand(),
                    new SystemReadStatusCommand(),
                    new SystemGetControlFlagsCommand(),
                    new SystemSetControlFlagsCommand(),
                    new SystemRebootCommand(),
                    new SystemResetCommand(),
                    new SystemReinitializeCommand(),
                    new SystemSetSubsystemCommand(),
                    new SystemClearExceptionCommand(),
                    new SystemReadProgrammingModeTimeoutCommand(),
                    new SystemDelayCommand(),
                    new SystemResetExecutionTimestampCommand(),
                    new SystemReadExecutionTimestampCommand(),
                    new SystemWriteMemoryCommand(),
                    new SystemGetMemoryTargetsCommand(),
                    new SystemReadMemoryCommand(),
                    new SystemCopyMemoryCommand(),
                    new SystemEraseMemoryCommand(),
                    new SystemReadBatteryStatusCommand(),
                    new SystemResetDataLogCommand(),
                    new SystemWriteDeviceManufacturingDataCommand(),
                    new SystemSetActivePartitionCommand(),
                    new SystemReadUptimeCommand(),
                    new SystemReadWicrosTransmitterBatteryStatusCommand(),
                    new SystemEchoCommand(),
                    new SystemPowerOffCommand(),
                    new SystemSetTestModeCommand(),
                },
                CapabilityType.System,
                logger);
        }

        /// <summary>
        /// Builds the EmergencyManagement container from five parameterless factories, its
        /// capability factory and six parameterless commands.
        /// </summary>
        private ICapabilityConstrainedContainer CreateEmergencyManagementContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // ReadEmergencyManagementCapabilitiesCommand sits at the end of the command list; the
            // capability factory is found by CapabilityType.EmergencyManagement.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new EmergencyManagementNoOperationCommandFactory(),
                    new EmergencyManagementReadStatusCommandFactory(),
                    new EmergencyManagementGetControlFlagsCommandFactory(),
                    new EmergencyManagementSetControlFlagsCommandFactory(),
                    new EmergencyManagementEnqueueEventCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.EmergencyManagement),
                    new EmergencyManagementNoOperationCommand(),
                    new EmergencyManagementReadStatusCommand(),
                    new EmergencyManagementGetControlFlagsCommand(),
                    new EmergencyManagementSetControlFlagsCommand(),
                    new EmergencyManagementEnqueueEventCommand(),
                    new ReadEmergencyManagementCapabilitiesCommand(),
                },
                CapabilityType.EmergencyManagement,
                logger);
        }

        /// <summary>
        /// Builds the EventNotificationService container. These commands are independent of the
        /// EnsSubscriptionManager built in the constructor, which uses the generated SubscribeV1
        /// call instead.
        /// </summary>
        private ICapabilityConstrainedContainer CreateEventNotificationServiceContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Six parameterless factories, the capability factory and seven commands, including
            // SubscribeToEventNotificationsCommand and the wake-up period setter.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new EventNotificationServiceNoOperationCommandFactory(),
                    new EventNotificationServiceReadEventCapabilitiesCommandFactory(),
                    new EventNotificationServiceReadStatusCommandFactory(),
                    new EventNotificationServiceReadSubscriptionsCommandFactory(),
                    new SubscribeToEventNotificationsCommandFactory(),
                    new EventNotificationServiceSetWakeupPeriodCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.EventNotificationService),
                    new EventNotificationServiceNoOperationCommand(),
                    new EventNotificationServiceReadEventCapabilitiesCommand(),
                    new EventNotificationServiceReadStatusCommand(),
                    new ReadEventNotificationServiceCapabilitiesCommand(),
                    new EventNotificationServiceReadSubscriptionsCommand(),
                    new SubscribeToEventNotificationsCommand(),
                    new EventNotificationServiceSetWakeupPeriodCommand(),
                },
                CapabilityType.EventNotificationService,
                logger);
        }

        /// <summary>
        /// Builds the Audio container. The start and stop pairs for tones, indicators, applets and
        /// real-time data each have their own factory and command.
        /// </summary>
        private ICapabilityConstrainedContainer CreateAudioContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // AudioSetControlFlagsCommand is the only command here that receives the logger. The
            // ADC calibration factory and command are registered in both a plain and a V2 form.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new AudioNoOperationCommandFactory(),
                    new AudioReadStatusCommandFactory(),
                    new AudioGetControlFlagsCommandFactory(),
                    new AudioSetControlFlagsCommandFactory(),
                    new AudioReadSupportedAppletsCommandFactory(),
                    new AudioStartToneCommandFactory(),
                    new AudioStopToneCommandFactory(),
                    new AudioStartIndicatorCommandFactory(),
                    new AudioStopIndicatorCommandFactory(),
                    new AudioStartAppletCommandFactory(),
                    new AudioStopAppletCommandFactory(),
                    new AudioStartRealTimeDataCommandFactory(),
                    new AudioStopRealTimeDataCommandFactory(),
                    new AudioStartAdcCalibrationCommandFactory(),
                    new AudioStartAdcCalibrationCommandFactoryV2(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Audio),
                    new AudioNoOperationCommand(),
                    new ReadAudioCapabilitiesCommand(),
                    new AudioReadStatusCommand(),
                    new AudioGetControlFlagsCommand(),
                    new AudioSetControlFlagsCommand(logger),
                    new AudioReadSupportedAppletsCommand(),
                    new AudioStartToneCommand(),
                    new AudioStopToneCommand(),
                    new AudioStartIndicatorCommand(),
                    new AudioStopIndicatorCommand(),
                    new AudioStartAppletCommand(),
                    new AudioStopAppletCommand(),
                    new AudioStartRealTimeDataCommand(),
                    new AudioStopRealTimeDataCommand(),
                    new AudioStartAdcCalibrationCommand(),
                    new AudioStartAdcCalibrationCommandV2(),
                },
                CapabilityType.Audio,
                logger);
        }

        /// <summary>
        /// Builds the container tagged CapabilityType.NearFieldMagneticInduction from thirteen
        /// parameterless Nfmi factories, the capability factory and thirteen commands.
        /// </summary>
        private ICapabilityConstrainedContainer CreateNfmiContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Unlike most lists, this one has no separate read-capabilities command after the
            // capability factory; the status read comes first instead.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new ReadNfmiStatusCommandFactory(),
                    new NfmiGetRadioInfoCommandFactory(),
                    new NfmiSetControlFlagsCommandFactory(),
                    new NfmiGetControlFlagsCommandFactory(),
                    new NfmiStartAudioStreamTestCommandFactory(),
                    new NfmiStopAudioStreamTestCommandFactory(),
                    new NfmiStartAudioQualityTestCommandFactory(),
                    new NfmiGetAudioQualityTestResultsCommandFactory(),
                    new NfmiStartRssiTestCommandFactory(),
                    new NfmiGetRssiTestResultsCommandFactory(),
                    new NfmiNoOperationCommandFactory(),
                    new NfmiInjectMessageCommandFactory(),
                    new NfmiSetSwitchMatrixOutputValueCommandFactory(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.NearFieldMagneticInduction),
                    new ReadNfmiStatusCommand(),
                    new NfmiGetRadioInfoCommand(),
                    new NfmiGetControlFlagsCommand(),
                    new NfmiSetControlFlagsCommand(),
                    new NfmiStartAudioStreamTestCommand(),
                    new NfmiStopAudioStreamTestCommand(),
                    new NfmiStartAudioQualityTestCommand(),
                    new NfmiGetAudioQualityTestResultsCommand(),
                    new NfmiStartRssiTestCommand(),
                    new NfmiGetRssiTestResultsCommand(),
                    new NfmiNoOperationCommand(),
                    new NfmiInjectMessageCommand(),
                    new NfmiSetSwitchMatrixOutputValueCommand(),
                },
                CapabilityType.NearFieldMagneticInduction,
                logger);
        }

        /// <summary>
        /// Builds the ApplicationFileSystem container. Two factories need the logger and are shared
        /// with their commands; everything else is parameterless.
        /// </summary>
        private ICapabilityConstrainedContainer CreateFileSystemContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Kept in a local so the same instance goes both into the list and, with
            // CommandProcessor, into ReadDfuPackageControlParcelsFileCommand near the end.
            IReadDfuPackageControlParcelsFileCommandFactory readDfuPackageControlParcelsFileCommandFactory =
                new ReadDfuPackageControlParcelsFileCommandFactory(logger);

            // Same pattern as above, for ReadImageSegmentLogFileCommand.
            IReadImageSegmentLogFileCommandFactory readImageSegmentLogFileCommandFactory =
                new ReadImageSegmentLogFileCommandFactory(logger);

            // File-level operations (directory, open, close, attributes, read, write, check) and
            // the Afs record operations are registered as separate factory and command sets in one
            // container.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new ReadApplicationFileSystemVersionCommandFactory(),
                    new ReadDirectoryCommandFactory(),
                    new OpenFileCommandFactory(),
                    new CloseFileCommandFactory(),
                    new ReadFileAttributesCommandFactory(),
                    new WriteFileCommandFactory(),
                    new ReadFileCommandFactory(),
                    new CheckFileCommandFactory(),
                    new AfsReadCommandFactory(),
                    new AfsReadLogCommandFactory(),
                    new AfsWriteCommandFactory(),
                    new AfsCheckCommandFactory(),
                    new AfsGetAttributesCommandFactory(),
                    new AfsEraseLogCommandFactory(),
                    readDfuPackageControlParcelsFileCommandFactory,
                    readImageSegmentLogFileCommandFactory,
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.ApplicationFileSystem),
                    new ReadApplicationFileSystemVersionCommand(),
                    new ReadFileSystemCapabilitiesCommand(),
                    new ReadDirectoryCommand(),
                    new OpenFileCommand(),
                    new CloseFileCommand(),
                    new ReadFileAttributesCommand(),
                    new WriteFileCommand(),
                    new ReadFileCommand(),
                    new CheckFileCommand(),
                    new AfsReadCommand(),
                    new AfsReadLogCommand(),
                    new AfsWriteCommand(),
                    new AfsCheckCommand(),
                    new AfsGetAttributesCommand(),
                    new AfsEraseLogCommand(),
                    new ReadDfuPackageControlParcelsFileCommand(
                        readDfuPackageControlParcelsFileCommandFactory,
                        CommandProcessor),
                    new ReadImageSegmentLogFileCommand(
                        readImageSegmentLogFileCommandFactory,
                        CommandProcessor),
                },
                CapabilityType.ApplicationFileSystem,
                logger);
        }

        /// <summary>
        /// Builds the LogicalParameterInterface container. It stores a cached command for Dispose
        /// and builds several factories around generated Lpi calls, so it is an instance method.
        /// </summary>
        private ICapabilityConstrainedContainer CreateParameterInterfaceContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Both write factories take the logger and are kept in locals. They are listed in the
            // container, while the WriteCompressedParametersCommand and WriteParametersCommand
            // below are built without arguments.
            IWriteCompressedParametersCommandFactory writeCompressedParametersCommandFactory = new WriteCompressedParametersCommandFactory(logger);
            IWriteParametersCommandFactory writeParametersCommandFactory = new WriteParametersCommandFactory(logger);

            // Stored before use so that Dispose releases the same instance that is placed in the
            // container below.
            _readDeviceParameterInterfaceVersionCommand = new ReadDeviceParameterInterfaceVersionCommand();

            // Four factories wrap generated Lpi calls from Services (GetParametersV1,
            // GetCompressedParametersV1, SetParametersV1 and SetCompressedParametersV1a), so
            // Services must already be assigned when this builder runs. The capability factory and
            // its read command sit at the end of the list.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new ReadParameterByIdCommandFactory(),
                    new ReadParameterArrayByIdCommandFactory(),
                    new CheckParametersCommandFactory(),
                    new ReadCompressedParametersCommandFactory(),
                    new ReadParametersCommandFactory(),
                    new ReadMinimumElementsCommandFactory(Services.Programming.Lpi.GetParametersV1),
                    new ReadCompressedMinimumElementsCommandFactory(Services.Programming.Lpi.GetCompressedParametersV1),
                    new ReadParameterInterfaceVersionCommandFactory(),
                    new ReadContextCommandFactory(),
                    new ReadLpiDiscoveryInfoCommandFactory(),
                    writeCompressedParametersCommandFactory,
                    writeParametersCommandFactory,
                    new WriteLogicalParametersCommandFactory(Services.Programming.Lpi.SetParametersV1),
                    new WriteCompressedLogicalParametersCommandFactory(Services.Programming.Lpi.SetCompressedParametersV1a),
                    new WriteParameterArrayByIdCommandFactory(),
                    new WriteParameterByIdCommandFactory(),
                    new LpiRefreshContextsCommandFactory(),
                    new RefreshContextByIdCommandFactory(),
                    new LpiGetCookieCommandFactory(),
                    new LpiSetCookieCommandFactory(),
                    new CopyGroupsByIdCommandFactory(),
                    new WriteParameterByIdCommand(),
                    new WriteParameterArrayByIdCommand(),
                    new ReadParameterByIdCommand(),
                    new ReadParameterArrayByIdCommand(),
                    new CheckParametersCommand(),
                    new ReadCompressedParametersCommand(),
                    new ReadParametersCommand(),
                    _readDeviceParameterInterfaceVersionCommand,
                    new ReadContextCommand(),
                    new ReadLpiDiscoveryInfoCommand(),
                    new WriteContextCommandFactory(),
                    new WriteCompressedParametersCommand(),
                    new WriteParametersCommand(),
                    new LpiRefreshContextsCommand(),
                    new RefreshContextByIdCommand(),
                    new LpiGetCookieCommand(),
                    new LpiSetCookieCommand(),
                    new CopyGroupsByIdCommand(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.LogicalParameterInterface),
                    new ReadParameterInterfaceCapabilitiesCommand(),
                },
                CapabilityType.LogicalParameterInterface,
                logger);
        }

        /// <summary>
        /// Builds the Multimodal container. These commands are listed independently of the
        /// ModalityStreamReaderFactory, which uses the generated Multimodal calls from Services.
        /// </summary>
        private ICapabilityConstrainedContainer CreateMultimodalContainer(
            ICategorizedLogger logger,
            IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Start, stop and number-of-records operations each register a plain and a V2 factory
            // with matching commands. The capability factory is found by
            // CapabilityType.Multimodal.
            return new CapabilityConstrainedContainer(
                new IHasCapabilityBit[]
                {
                    new MultimodalNoOperationCommandFactory(),
                    new MultimodalReadStatusCommandFactory(),
                    new MultimodalGetControlFlagsCommandFactory(),
                    new MultimodalSetControlFlagsCommandFactory(),
                    new MultimodalStartRecordsRequestCommandFactory(),
                    new MultimodalStartRecordsRequestCommandFactoryV2(),
                    new MultimodalStopRecordsRequestCommandFactory(),
                    new MultimodalStopRecordsRequestCommandFactoryV2(),
                    new MultimodalReadModalityIdentifierCapabilitiesCommandFactory(),
                    new MultimodalReadModalityInformationCommandFactory(),
                    new MultimodalReadNumberOfRecordsAvailableCommandFactory(),
                    new MultimodalReadNumberOfRecordsAvailableCommandFactoryV2(),
                    capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Multimodal),
                    new MultimodalNoOperationCommand(),
                    new MultimodalReadStatusCommand(),
                    new MultimodalGetControlFlagsCommand(),
                    new MultimodalSetControlFlagsCommand(),
                    new MultimodalStartRecordsRequestCommand(),
                    new MultimodalStartRecordsRequestCommandV2(),
                    new MultimodalStopRecordsRequestCommand(),
                    new MultimodalStopRecordsRequestCommandV2(),
                    new MultimodalReadModalityIdentifierCapabilitiesCommand(),
                    new MultimodalReadModalityInformationCommand(),
                    new MultimodalReadNumberOfRecordsAvailableCommand(),
                    new MultimodalReadNumberOfRecordsAvailableCommandV2(),
                },
                CapabilityType.Multimodal,
                logger);
        }
    }
}
