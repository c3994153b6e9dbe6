/*
 * Builds and owns the command set for devices whose application id is 148, and releases it again
 * on disposal. The main constructor checks its arguments and then wires shared pieces in a fixed
 * order: packet factory, cacheable command registry, Services, VirtualCommands, the event
 * subscription manager, and one list of capability-reading factories. CreateCommandSet joins a
 * public set, a private set and, by default, seventeen capability-constrained containers. Each
 * container pairs the command factories and commands of one CapabilityType with the matching
 * capability factory taken from that shared list. Dispose releases the objects these builders
 * stored in fields, so what it frees depends on whether the command set was built.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.IntertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.RealTime;
using PRINOZO.FCP.Protocols.Piccolo.Commands.RealTime;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.RealTime;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.RealTime;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Derives from Protocol and overrides its applicability check, memory bank table, command set
    /// creation and disposal. The virtual members let a subclass built through the protected
    /// constructor supply its own transport, services and managers.
    /// </summary>
    public class PiccoloProtocol : Protocol, IPiccoloProtocol, IBuildDependentCommandSet
    {
        /// <summary>
        /// Only this value makes IsProtocolApplicableToApplicationId return true.
        /// </summary>
        public const int PiccoloProtocolApplicationId = 148;
        /// <summary>
        /// Largest payload for the Programming service. It fills that entry of
        /// MaxPayloadPerServiceSizes, is passed again to PacketFactory and PiccoloProtocolServices,
        /// and is given to SystemWriteMemoryCommandFactory.
        /// </summary>
        public const int ProgrammingServiceMaxPayloadSize = 493;

        /// <summary>
        /// Per-service payload limits handed to the PacketFactory this class builds. Only
        /// Programming (493) and LegacySsi (4) have entries. Other service types such as Supervisor
        /// or RealTime have none here, so any limit for them is decided inside PacketFactory. Being
        /// static, the table is shared by all instances.
        /// </summary>
        public static readonly IReadOnlyDictionary<PiccoloServiceType, int> MaxPayloadPerServiceSizes = new Dictionary<PiccoloServiceType, int>()
        {
            [PiccoloServiceType.Programming] = ProgrammingServiceMaxPayloadSize,
            [PiccoloServiceType.LegacySsi] = 4
        };

        /// <summary>
        /// Maps memory space numbers 0 to 10 to memory identifiers for
        /// SystemGetMemoryTargetsCommandFactory. Each key equals the byte given first to the
        /// MemoryProperties of the same identifier in MemoryBankProperties, so keep the two tables
        /// in step when editing either one.
        /// </summary>
        private static readonly Dictionary<int, MemoryIdentifier> MemorySpacesDictionary = new Dictionary<int, MemoryIdentifier>()
        {
            { 0, MemoryIdentifier.EzairoXMemory },
            { 1, MemoryIdentifier.EzairoYMemory },
            { 2, MemoryIdentifier.EzairoPMemory },
            { 3, MemoryIdentifier.EzairoEeprom },
            { 4, MemoryIdentifier.EzairoFlash },
            { 5, MemoryIdentifier.EzairoCm3 },
            { 6, MemoryIdentifier.BleRadioNonVolatile },
            { 7, MemoryIdentifier.BleRadioRam },
            { 8, MemoryIdentifier.NfmiRadioNonVolatile },
            { 9, MemoryIdentifier.BleRadioNonVolatileRecord },
            { 10, MemoryIdentifier.ReceiverNonVolatile },
        };

        /// <summary>
        ///     Priority of supported ssi service request based on the order.
        /// </summary>
        public static readonly IReadOnlyList<PiccoloServiceType> SupportedServicePriorities = new List<PiccoloServiceType>() {
            PiccoloServiceType.Supervisor,
            PiccoloServiceType.RealTime,
            PiccoloServiceType.Programming,
            PiccoloServiceType.LegacySsi,
            PiccoloServiceType.EventNotification,
        };

        /// <summary>
        /// Set only by the main constructor. It is read by the registry, subscription manager,
        /// exception service and modality reader factory, and is type-tested to tell a BLE
        /// connection from any other.
        /// </summary>
        private readonly IDeviceConnection _deviceConnection;
        /// <summary>
        /// Guards Dispose so that a second call returns at once.
        /// </summary>
        private bool _disposed;
        private readonly Version _protocolVersion;
        /// <summary>
        /// Built once per instance from MaxPayloadPerServiceSizes and handed out only through the
        /// private command set.
        /// </summary>
        private readonly PacketFactory _packetFactory;
        /// <summary>
        /// Kept as the concrete type so Dispose can release it; SubscriptionManager exposes it as
        /// the interface.
        /// </summary>
        private readonly EnsSubscriptionManager _subscriptionManager;
        /// <summary>
        /// Created over the device connection before Services, which receives it, and disposed last
        /// in Dispose.
        /// </summary>
        private readonly CacheableCommandRegistry _cacheableCommandRegistry;
        /// <summary>
        /// Stays null unless CreatePublicCommandSet runs with a BLE connection; Dispose tolerates
        /// the null.
        /// </summary>
        private ModalityStreamReaderFactory _modalityStreamReaderFactory;
        /// <summary>
        /// True by default, so the main constructor on its own makes this protocol own and dispose
        /// the transport. Only the overload that takes shouldDisposePacketTransport changes it.
        /// </summary>
        private readonly bool _shouldDisposePacketTransport = true;
        /// <summary>
        /// Holds one factory per capability type. It is built once and shared by every
        /// Create...Container method, and each method picks its own factory with Single.
        /// </summary>
        private readonly IReadOnlyList<ICapabilitiesCommandFactory> _capabilityCommandFactories;
        /// <summary>
        /// The next three fields keep commands created while building the Device and parameter
        /// interface containers, so that Dispose can release them. They are null until those
        /// containers are built.
        /// </summary>
        private ReadDeviceFirmwareVersionCommand _readDeviceFirmwareVersionCommand;
        private ReadDeviceFittingCompatibilityInformationCommand _readDeviceFittingCompatibilityInformationCommand;
        private Commands.Implementations.LPI.ReadDeviceParameterInterfaceVersionCommand _readDeviceParameterInterfaceVersionCommand;
        /// <summary>
        /// Set by the main constructor; it is virtual so a subclass using the protected constructor
        /// can supply its own logger.
        /// </summary>
        protected virtual ICategorizedLogger Logger { get; }

        /// <summary>
        /// Example: 148 gives true, while 149 or 0 gives false; no other id is accepted.
        /// </summary>
        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            return applicationId == PiccoloProtocolApplicationId;
        }

        /// <summary>
        /// Overload for BLE connections that also decides who owns the transport. It first runs the
        /// main constructor with the connection passed as an IDeviceConnection, so all checks and
        /// wiring happen there.
        /// </summary>
        public PiccoloProtocol(IBleDeviceConnection bleDeviceConnection, Version protocolVersion, IPacketTransport packetTransport, bool shouldDisposePacketTransport,
            IPiccoloCommandProcessor commandProcessor, IPiccoloCommandCapabilities capabilities, ICategorizedLogger logger)
            : this(bleDeviceConnection, protocolVersion, packetTransport, commandProcessor, capabilities, logger)
        {
            // Runs after the chained constructor and overrides the field's default of true. The
            // readonly field may still be assigned here because this is a constructor body.
            _shouldDisposePacketTransport = shouldDisposePacketTransport;
        }

        /// <summary>
        /// For a subclass that builds its own connection, transport, services and subscription
        /// manager and overrides the members that expose them.
        /// </summary>
        protected PiccoloProtocol(bool isWiredDeviceConnection)
        {
        }

        /// <summary>
        /// One entry per memory identifier, created anew for each instance. The property
        /// initializer runs for every constructor that does not chain with this(...), including the
        /// protected one. The table feeds the public SuppliedMemoryBankPropertyProvider, the system
        /// write-memory factory and the firmware-upgrade checksum factory, which takes each entry's
        /// ID as an int.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; } =
            new Dictionary<MemoryIdentifier, MemoryProperties>()
            {
                [MemoryIdentifier.EzairoXMemory] = new MemoryProperties(((byte)0), ((ushort)(3))),
                [MemoryIdentifier.EzairoYMemory] = new MemoryProperties(((byte)1), ((ushort)(3))),
                [MemoryIdentifier.EzairoPMemory] = new MemoryProperties(((byte)2), ((ushort)(4))),
                [MemoryIdentifier.EzairoEeprom] = new MemoryProperties(((byte)3), ((ushort)(1))),
                [MemoryIdentifier.EzairoFlash] = new MemoryProperties(((byte)4), ((ushort)(1))),
                [MemoryIdentifier.EzairoCm3] = new MemoryProperties(((byte)5), ((ushort)(1))),
                [MemoryIdentifier.BleRadioNonVolatile] = new MemoryProperties(((byte)6), ((ushort)(1))),
                [MemoryIdentifier.BleRadioRam] = new MemoryProperties(((byte)7), ((ushort)(1))),
                [MemoryIdentifier.NfmiRadioNonVolatile] = new MemoryProperties(((byte)8), ((ushort)(4))),
                [MemoryIdentifier.BleRadioNonVolatileRecord] = new MemoryProperties(((byte)9), ((ushort)(1))),
                [MemoryIdentifier.ReceiverNonVolatile] = new MemoryProperties(((byte)10), ((ushort)(1))),
            };

        /// <summary>
        /// Main constructor. The order of construction matters because each later object is given
        /// something built by an earlier line. Moving a line above the one that creates what it
        /// uses would pass an unset value.
        /// </summary>
        public PiccoloProtocol(IDeviceConnection deviceConnection, Version protocolVersion, IPacketTransport packetTransport,
            IPiccoloCommandProcessor commandProcessor, IPiccoloCommandCapabilities capabilities, ICategorizedLogger logger)
        {
            // Each required argument passes through ThrowIfNull, and the value it returns is what
            // gets stored.
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
            _protocolVersion = protocolVersion.ThrowIfNull(nameof(protocolVersion));
            PacketTransport = packetTransport.ThrowIfNull(nameof(packetTransport));
            Logger = logger.ThrowIfNull(nameof(logger));

            // The packet factory needs nothing from the arguments, so it can be built before the
            // command processor is stored.
            _packetFactory = new PacketFactory(MaxPayloadPerServiceSizes, ProgrammingServiceMaxPayloadSize);
            CommandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            // capabilities is only checked here and is not kept in a field. Its only use is as an
            // argument to PiccoloProtocolServices below.
            capabilities.ThrowIfNull(nameof(capabilities));
            // Must exist before Services, which receives it.
            _cacheableCommandRegistry = new CacheableCommandRegistry(_deviceConnection);

            // Services wraps the command processor with the version, capabilities, registry and
            // the Programming payload limit. VirtualCommands and the subscription manager both
            // read from it, so it has to come first.
            Services = new PiccoloProtocolServices(_protocolVersion, CommandProcessor, capabilities, _cacheableCommandRegistry, Logger, ProgrammingServiceMaxPayloadSize);
            VirtualCommands = new PiccoloVirtualCommands(Services, CommandProcessor);
            // The subscription manager receives the SubscribeV1 member of the event notification
            // service, plus the transport and connection. Its logger is a child category of the
            // parent logger; if ParentLogger is null, the null-conditional chain passes null
            // instead of throwing.
            _subscriptionManager = new EnsSubscriptionManager(Services.Programming.Device.EventNotification.SubscribeV1, PacketTransport, _deviceConnection,
                Logger?.ParentLogger?.BindCategory("EnsSubscriptionManager"));
            // Built last because nothing else in the constructor needs it. The container builders
            // read it later, during CreateCommandSet.
            _capabilityCommandFactories = CapabilityContainerFactories();
        }

        /// <summary>
        /// These properties are virtual so a subclass can return its own objects. The base code
        /// reads PacketTransport, Services, VirtualCommands and CommandProcessor through the
        /// properties, so overriding them changes what the command set and Dispose use.
        /// </summary>
        public virtual IPacketTransport PacketTransport { get; }
        public virtual IPiccoloProtocolServices Services { get; }
        public virtual IPiccoloVirtualCommands VirtualCommands { get; }
        public virtual IPiccoloCommandProcessor CommandProcessor { get; }
        /// <summary>
        /// Returns the field, and Dispose releases that field directly. Dispose therefore always
        /// targets the manager built by the main constructor, even when a subclass overrides this
        /// property.
        /// </summary>
        public virtual IEnsSubscriptionManager SubscriptionManager => _subscriptionManager;

        /// <summary>
        /// Implement this method to provide processing logic whenever this element is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Repeat calls return here, so this method disposes each owned object at most once.
            if (_disposed)
                return;

            // Managed objects are released only on an explicit dispose; with disposing false the
            // method only marks the instance disposed.
            if (disposing)
            {
                // If the connection does not implement IHasDeviceAddress, the cast yields null and
                // the address part of the message is empty.
                Logger.Info($"Disposing protocol associated with device {(_deviceConnection as IHasDeviceAddress)?.DeviceAddress}");
                // These commands exist only if the Device and parameter interface containers were
                // built; otherwise the null-conditional calls skip them.
                _readDeviceFirmwareVersionCommand?.Dispose();
                _readDeviceFittingCompatibilityInformationCommand?.Dispose();
                _readDeviceParameterInterfaceVersionCommand?.Dispose();

                // The transport is released only when this instance owns it; with
                // shouldDisposePacketTransport set to false it is left undisposed here.
                if (_shouldDisposePacketTransport)
                {
                    PacketTransport?.Dispose();
                }
                // The device connection, command processor and Services are not disposed in this
                // method.
                _subscriptionManager?.Dispose();
                _modalityStreamReaderFactory?.Dispose();
                _cacheableCommandRegistry?.Dispose();
            }
            // Set even when disposing is false, so a later explicit Dispose does nothing.
            _disposed = true;
        }

        /// <summary>
        /// Builds the objects that any user of the command set may resolve. It also creates the
        /// modality stream reader factory as a side effect, so Dispose can release that factory
        /// only after this method has run.
        /// </summary>
        protected virtual List<object> CreatePublicCommandSet()
        {
            // Authentication uses the system service's challenge and authenticate members,
            // together with the command processor.
            var authenticationService = new PiccoloAuthenticationService(CommandProcessor, Services.Programming.Device.System.GetAuthenticationChallengeV1,
                Services.Programming.Device.System.AuthenticateV1);
            // The first argument tells the exception service whether the connection is BLE. The
            // remaining arguments are system, parameter interface, file system and radio service
            // members it can call for uptime, parameters, and the exception, fault and trace logs.
            var exceptionService = new HearingAidExceptionService(_deviceConnection is IBleDeviceConnection, CommandProcessor, Services.Programming.Device.System.GetUpTimeV1,
                Services.Programming.Lpi.GetParameterById, Services.Programming.Afs.ReadExceptionLogV1, Services.Programming.Afs.ReadBleFaultLogV1, Services.Programming.Afs.EraseExceptionLogV1, Services.Programming.Afs.ClearBleFaultLogV1, Services.Programming.Device.RF.ClearBleFaultLogV1,
                Services.Programming.Afs.ReadExceptionTraceV1);

            // The initial entries come in this order: connection, transport and processor; then
            // providers built from Services.Capabilities and MemoryBankProperties; then the two
            // services and the mute virtual command.
            List<object> publicCommandSet = new List<object> {
                _deviceConnection,
                PacketTransport,
                CommandProcessor,
                new CommandAvailabilityProvider(Services.Capabilities),
                new SuppliedMemoryBankPropertyProvider(MemoryBankProperties),
                authenticationService,
                exceptionService,
                VirtualCommands.Mute
            };

            // Only BLE connections get a modality stream reader. For any other connection nothing
            // is added and the field stays null.
            if (_deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                // The reader uses the multimodal capabilities query and the V2 start and stop
                // record requests.
                _modalityStreamReaderFactory = new ModalityStreamReaderFactory(bleDeviceConnection, PacketTransport,
                    Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1, Services.Programming.Device.Multimodal.StartRecordsRequestV2, Services.Programming.Device.Multimodal.StopRecordsRequestV2, Logger);
                publicCommandSet.Add(_modalityStreamReaderFactory);
            }

            // Services and VirtualCommands go in last, after the optional modality factory.
            publicCommandSet.Add(new DeviceFirmwareUpdateImageConfirmation(Logger));
            publicCommandSet.Add(Services);
            publicCommandSet.Add(VirtualCommands);
            return publicCommandSet;
        }

        /// <summary>
        /// Virtual so a subclass can change which containers exist. Each entry is built from the
        /// shared capability factory list, and the list order is the order in which
        /// CreateCommandSet later reads their supported components.
        /// </summary>
        protected virtual IReadOnlyList<ICapabilityConstrainedContainer> CreateConstrainedContainers()
        {
            return new List<ICapabilityConstrainedContainer> {
                CreateSupervisorContainer(Logger, _capabilityCommandFactories),
                CreateAudioContainer(Logger, _capabilityCommandFactories),
                CreateDeviceContainer(Logger, _capabilityCommandFactories),
                CreateSystemContainer(Logger, _capabilityCommandFactories),
                CreateFileSystemContainer(Logger, _capabilityCommandFactories),
                CreateUserInterfaceContainer(Logger, _capabilityCommandFactories),
                CreateRadioFrequencyContainer(Logger, _capabilityCommandFactories),
                CreateParameterInterfaceContainer(Logger, _capabilityCommandFactories),
                CreateReceiverContainer(Logger, _capabilityCommandFactories),
                CreateNfmiContainer(Logger, _capabilityCommandFactories),
                CreateImuContainer(Logger, _capabilityCommandFactories),
                CreateDebugContainer(Logger, _capabilityCommandFactories),
                CreateDeviceFirmwareUpgradeContainer(Logger, _capabilityCommandFactories),
                CreateEmergencyManagementContainer(Logger, _capabilityCommandFactories),
                CreateEventNotificationServiceContainer(Logger, _capabilityCommandFactories),
                CreateRealTimeServiceContainer(Logger, _capabilityCommandFactories),
                CreateMultimodalContainer(Logger, _capabilityCommandFactories),
            };
        }

        /// <summary>
        /// Builds the three sets and passes all their objects to DependencyResolver.Resolve in one
        /// sequence: public objects first, then containers, then private ones. Only after that does
        /// it ask each container for its supported components.
        /// </summary>
        protected override DependencyResolvingContainer CreateCommandSet()
        {
            List<object> publicCommandSet = CreatePublicCommandSet();
            IList<object> privateCommandSet = CreatePrivateCommandSet();
            IReadOnlyList<ICapabilityConstrainedContainer> constrainedContainers = CreateConstrainedContainers();
            // Resolve sees the container objects themselves here, not yet the components they will
            // report.
            DependencyResolver.Resolve(publicCommandSet.Concat(constrainedContainers).Concat(privateCommandSet));
            // Supported components are appended to the public list container by container, so
            // earlier containers' components come before later ones. The containers themselves are
            // not placed in the returned container.
            foreach (var constrainedContainer in constrainedContainers)
            {
                publicCommandSet.AddRange(constrainedContainer.GetSupportedComponents());
            }
            // The private set goes in separately from the public one; PacketTransport appears in
            // both.
            return new DependencyResolvingContainer(publicCommandSet, privateCommandSet, logger: Logger);
        }

        /// <summary>
        /// Objects for internal use by the command set: the logger, the transport, this instance's
        /// packet factory, and a new ChecksumGenerator on every call.
        /// </summary>
        protected virtual IList<object> CreatePrivateCommandSet()
        {
            var privateCommandSet = new List<object> {
                Logger,
                PacketTransport,
                _packetFactory,
                new ChecksumGenerator()
            };

            return privateCommandSet;
        }

        /// <summary>
        /// Creates seventeen capability-reading factories, one for each container built in
        /// CreateConstrainedContainers. Each container method picks its factory with Single on
        /// CapabilityType, which throws if this list holds none or more than one of that type.
        /// Adding a second factory with a type already present therefore makes that container's
        /// lookup throw.
        /// </summary>
        private static IReadOnlyList<ICapabilitiesCommandFactory> CapabilityContainerFactories()
        {
            return new List<ICapabilitiesCommandFactory>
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
                new ReadMultimodalCapabilitiesCommandFactory()
            };
        }

        /// <summary>
        /// Static because it needs no instance state. Like the other builders, it lists the
        /// factories first and the commands second, then joins both into one array for a
        /// CapabilityConstrainedContainer of a single CapabilityType.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateSupervisorContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The Supervisor capability factory from the shared list joins the factories; each
            // other builder does the same for its own type.
            List<IHasCapabilityBit> supervisorGenericFactories = new List<IHasCapabilityBit>()
            {
                new SupervisorNoOperationCommandFactory(),
                new SupervisorGetServiceStatusCommandFactory(),
                new SupervisorResetServicesCommandFactory(),
                new SupervisorGetServicesCommandFactory(),
                new SupervisorGetServiceCapabilitiesCommandFactory(),
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Supervisor)
            };
            List<IHasCapabilityBit> supervisorCommands = new List<IHasCapabilityBit>()
            {
                new SupervisorNoOperationCommand(),
                new ReadSupervisorCapabilitiesCommand(),
                new SupervisorGetServiceStatusCommand(),
                new SupervisorResetServicesCommand(),
                new SupervisorGetServicesCommand(),
                new SupervisorGetServiceCapabilitiesCommand()
            };

            // Every object in the array implements IHasCapabilityBit. The container is tagged with
            // CapabilityType.Supervisor and the given logger.
            return new CapabilityConstrainedContainer(supervisorGenericFactories.Concat(supervisorCommands).ToArray(), CapabilityType.Supervisor, logger);
        }

        /// <summary>
        /// Instance method because it stores two commands in fields for Dispose. If it runs more
        /// than once, Dispose releases only the commands from the latest call.
        /// </summary>
        private ICapabilityConstrainedContainer CreateDeviceContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The two exception status factories are kept in variables because the matching
            // commands below receive the same instances.
            var readDeviceExceptionStatusCommandFactoryV1 = new ReadDeviceExceptionStatusCommandFactoryV1();
            var readDeviceExceptionStatusCommandFactoryV2 = new ReadDeviceExceptionStatusCommandFactoryV2();
            // Stored in fields and also added to the command list, so the container and Dispose
            // refer to the same objects.
            _readDeviceFirmwareVersionCommand = new ReadDeviceFirmwareVersionCommand();
            _readDeviceFittingCompatibilityInformationCommand = new ReadDeviceFittingCompatibilityInformationCommand();

            // The Device capability factory is the last entry. The V1 and V2 exception status
            // factories are the variables created above.
            List<IHasCapabilityBit> deviceGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Device)
            };
            // Apart from the two exception status commands, which take their factories, every
            // command here is built without arguments.
            List<IHasCapabilityBit> deviceCommands = new List<IHasCapabilityBit>()
            {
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
                new ReadDeviceEnumCapabilitiesCommand()
            };

            return new CapabilityConstrainedContainer(deviceGenericFactories.Concat(deviceCommands).ToArray(), CapabilityType.Device, logger);
        }

        /// <summary>
        /// Instance method because several commands need CommandProcessor and the checksum factory
        /// reads MemoryBankProperties. Each command is built with its own factory instance, which
        /// is also listed among the factories, so the container holds both halves of each pair.
        /// </summary>
        private ICapabilityConstrainedContainer CreateDeviceFirmwareUpgradeContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // The as-cast yields null if the picked factory does not implement
            // IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory. That value is passed unchanged
            // to the capabilities command below.
            var readDeviceFirmwareUpgradeCapabilitiesCommandFactory = capabilityFactories.Single(x => x.CapabilityType == CapabilityType.DeviceFirmwareUpgrade)
                as IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory;

            var deviceFirmwareUpgradeWriteParcelCommandFactory = new DeviceFirmwareUpgradeWriteParcelCommandFactory();
            var deviceFirmwareUpgradeAsyncWriteParcelContinueCommandFactory = new DeviceFirmwareUpgradeAsyncWriteParcelCommandFactory();
            var deviceFirmwareUpgradeGetStatusCommandFactory = new DeviceFirmwareUpgradeGetStatusCommandFactory();
            var deviceFirmwareUpgradeGetStatusCommandFactoryV1a = new DeviceFirmwareUpgradeGetStatusCommandFactoryV1a();
            var deviceFirmwareUpgradeRequestOperationCommandFactory = new DeviceFirmwareUpgradeRequestOperationCommandFactory();
            var deviceFirmwareUpgradeGetPackageInformationCommandFactory = new DeviceFirmwareUpgradeGetPackageInformationCommandFactory();
            var deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory = new DeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory();
            var deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory = new DeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory();
            // Receives the ID of every entry in MemoryBankProperties as an int, which is eleven
            // values with the table as shown.
            var deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory = new DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory(
                MemoryBankProperties.Values.Select(x => (int)x.ID).AsReadOnlyCollection());

            var deviceFirmwareUpgradeWriteParcelCommand = new DeviceFirmwareUpgradeWriteParcelCommand(deviceFirmwareUpgradeWriteParcelCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeAsyncWriteParcelCommand = new DeviceFirmwareUpgradeAsyncWriteParcelCommand(deviceFirmwareUpgradeAsyncWriteParcelContinueCommandFactory, CommandProcessor);
            var readDeviceFirmwareUpgradeCapabilitiesCommand = new ReadDeviceFirmwareUpgradeCapabilitiesCommand(readDeviceFirmwareUpgradeCapabilitiesCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetStatusCommand = new DeviceFirmwareUpgradeGetStatusCommand(deviceFirmwareUpgradeGetStatusCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetStatusCommandV1a = new DeviceFirmwareUpgradeGetStatusCommandV1a(deviceFirmwareUpgradeGetStatusCommandFactoryV1a, CommandProcessor);
            var deviceFirmwareUpgradeRequestOperationCommand = new DeviceFirmwareUpgradeRequestOperationCommand(deviceFirmwareUpgradeRequestOperationCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetPackageInformationCommand = new DeviceFirmwareUpgradeGetPackageInformationCommand(deviceFirmwareUpgradeGetPackageInformationCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetPackageCapabilitiesCommand = new DeviceFirmwareUpgradeGetPackageCapabilitiesCommand(deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetScriptCapabilitiesCommand = new DeviceFirmwareUpgradeGetScriptCapabilitiesCommand(deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory, CommandProcessor);
            var deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand = new DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand(
                deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory, CommandProcessor);

            // The capability factory is looked up again with Single. It is the same instance as
            // the one cast above, because the shared list is built once.
            List<IHasCapabilityBit> deviceFirmwareUpgradeGenericFactories = new List<IHasCapabilityBit>()
            {
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.DeviceFirmwareUpgrade),
                deviceFirmwareUpgradeWriteParcelCommandFactory,
                deviceFirmwareUpgradeAsyncWriteParcelContinueCommandFactory,
                deviceFirmwareUpgradeGetStatusCommandFactory,
                deviceFirmwareUpgradeGetStatusCommandFactoryV1a,
                deviceFirmwareUpgradeRequestOperationCommandFactory,
                deviceFirmwareUpgradeGetPackageInformationCommandFactory,
                deviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory,
                deviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory,
                deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory
            };

            // Ten commands, each paired with one of the ten factories above.
            List<IHasCapabilityBit> DeviceFirmwareUpgradeCommands = new List<IHasCapabilityBit>()
            {
                deviceFirmwareUpgradeWriteParcelCommand,
                deviceFirmwareUpgradeAsyncWriteParcelCommand,
                readDeviceFirmwareUpgradeCapabilitiesCommand,
                deviceFirmwareUpgradeGetStatusCommand,
                deviceFirmwareUpgradeGetStatusCommandV1a,
                deviceFirmwareUpgradeRequestOperationCommand,
                deviceFirmwareUpgradeGetPackageInformationCommand,
                deviceFirmwareUpgradeGetPackageCapabilitiesCommand,
                deviceFirmwareUpgradeGetScriptCapabilitiesCommand,
                deviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand
            };

            return new CapabilityConstrainedContainer(deviceFirmwareUpgradeGenericFactories.Concat(DeviceFirmwareUpgradeCommands).ToArray(), CapabilityType.DeviceFirmwareUpgrade, logger);
        }

        /// <summary>
        /// Static. Nine factories, including the shared Debug capability factory, and nine
        /// commands, all built without arguments.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateDebugContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> debugGenericFactories = new List<IHasCapabilityBit>()
            {
                new DebugNoOperationCommandFactory(),
                new DebugReadStatusCommandFactory(),
                new DebugGetControlFlagsCommandFactory(),
                new DebugSetControlFlagsCommandFactory(),
                new DebugFilterQSpyObjectCommandFactory(),
                new DebugSetQSpyRecordFilterCommandFactory(),
                new DebugReadParameterInformationCommandFactory(),
                new DebugReadEnumInformationCommandFactory(),
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Debug)
            };
            List<IHasCapabilityBit> debugCommands = new List<IHasCapabilityBit>()
            {
                new DebugNoOperationCommand(),
                new ReadDebugCapabilitiesCommand(),
                new DebugReadStatusCommand(),
                new DebugGetControlFlagsCommand(),
                new DebugSetControlFlagsCommand(),
                new DebugFilterQSpyObjectCommand(),
                new DebugSetQSpyRecordFilterCommand(),
                new DebugReadParameterInformationCommand(),
                new DebugReadEnumInformationCommand()
            };

            return new CapabilityConstrainedContainer(debugGenericFactories.Concat(debugCommands).ToArray(), CapabilityType.Debug, logger);
        }

        /// <summary>
        /// Static. Ten factories, including the capability factory picked for
        /// CapabilityType.InertialMeasurementUnit, and ten argument-free commands.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateImuContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> inertialMeasurementUnitGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.InertialMeasurementUnit)
            };
            List<IHasCapabilityBit> inertialMeasurementUnitCommands = new List<IHasCapabilityBit>()
            {
                new ImuNoOperationCommand(),
                new ImuReadStatusCommand(),
                new ImuGetControlFlagsCommand(),
                new ImuSetControlFlagsCommand(),
                new ImuSetTestModeCommand(),
                new ImuReadTestModeDataCommand(),
                new ImuRefreshAutoSleepTimeoutCommand(),
                new ReadImuCapabilitiesCommand(),
                new StartImuSensorCommand(),
                new StopImuSensorCommand()
            };

            return new CapabilityConstrainedContainer(inertialMeasurementUnitGenericFactories.Concat(inertialMeasurementUnitCommands).ToArray(), CapabilityType.InertialMeasurementUnit, logger);
        }

        /// <summary>
        /// An instance method only because MicrophoneMuteToggleCommand needs the protocol version.
        /// </summary>
        private ICapabilityConstrainedContainer CreateUserInterfaceContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> userInterfaceCommonFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.UserInterface)
            };

            // MicrophoneMuteToggleCommand receives the protocol version that was given to the
            // constructor.
            List<IHasCapabilityBit> userInterfaceCommands = new List<IHasCapabilityBit>()
            {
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
                new MicrophoneMuteToggleCommand(_protocolVersion)
            };

            return new CapabilityConstrainedContainer(userInterfaceCommonFactories.Concat(userInterfaceCommands).ToArray(), CapabilityType.UserInterface, logger);
        }

        /// <summary>
        /// Instance method because it reads the protocol version, the Logger property and
        /// CommandProcessor.
        /// </summary>
        private ICapabilityConstrainedContainer CreateRadioFrequencyContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            bool useExtendedQueryResponse = _protocolVersion >= new Version("0.3.1.6");
            // The flag and the logger go to the delete-association factory, which is later shared
            // with its command.
            var radioFrequencyDeleteAccessoryAssociationCommandFactory =
                new RadioFrequencyDeleteAccessoryAssociationCommandFactory(Logger, useExtendedQueryResponse, 5);
            // Uses the Logger property, not the logger parameter; when called from
            // CreateConstrainedContainers, both are the same object.
            var radioFrequencyClearBondKeysCommandFactory = new RadioFrequencyClearBondKeysCommandFactory(Logger);

            List<IHasCapabilityBit> radioFrequencyGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.RadioFrequency)
            };
            // The last two commands receive CommandProcessor and the factory instances created
            // above, so each shares its factory with the container.
            List<IHasCapabilityBit> radioFrequencyCommads = new List<IHasCapabilityBit>()
            {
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
                new RadioFrequencyDeleteAccessoryAssociationCommand(CommandProcessor, radioFrequencyDeleteAccessoryAssociationCommandFactory),
                new RadioFrequencyClearBondKeysCommand(CommandProcessor, radioFrequencyClearBondKeysCommandFactory)
            };

            return new CapabilityConstrainedContainer(radioFrequencyGenericFactories.Concat(radioFrequencyCommads).ToArray(), CapabilityType.RadioFrequency, logger);
        }

        /// <summary>
        /// The smallest container: one data-request factory and the RealTime capability factory,
        /// with a single command built on that same factory and CommandProcessor.
        /// </summary>
        private ICapabilityConstrainedContainer CreateRealTimeServiceContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Typed as interfaces; the same factory instance goes into the factory list and into
            // the command.
            IRequestRealTimeServiceDataCommandFactory factory = new RequestRealTimeServiceDataCommandFactory();
            IRequestRealTimeServiceDataCommand command = new RequestRealTimeServiceDataCommand(factory, CommandProcessor);

            List<IHasCapabilityBit> realTimeServiceGenericFactories = new List<IHasCapabilityBit>()
            {
                factory,
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.RealTime)
            };
            List<IHasCapabilityBit> realTimeServiceCommads = new List<IHasCapabilityBit>()
            {
                command
            };

            return new CapabilityConstrainedContainer(realTimeServiceGenericFactories.Concat(realTimeServiceCommads).ToArray(), CapabilityType.RealTime, logger);
        }

        /// <summary>
        /// Static. Six factories plus the Receiver capability factory, and seven argument-free
        /// commands.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateReceiverContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> ReceiverGenericFactories = new List<IHasCapabilityBit>()
            {
                new ReceiverNoOperationCommandFactory(),
                new ReceiverReadStatusCommandFactory(),
                new ReceiverGetControlFlagsCommandFactory(),
                new ReceiverSetControlFlagsCommandFactory(),
                new StartReceiverSensorCommandFactory(),
                new StopReceiverSensorCommandFactory(),
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Receiver)
            };
            List<IHasCapabilityBit> ReceiverCommads = new List<IHasCapabilityBit>()
            {
                new ReceiverNoOperationCommand(),
                new ReadReceiverCapabilitiesCommand(),
                new ReceiverReadStatusCommand(),
                new ReceiverGetControlFlagsCommand(),
                new ReceiverSetControlFlagsCommand(),
                new StartReceiverSensorCommand(),
                new StopReceiverSensorCommand()
            };

            return new CapabilityConstrainedContainer(ReceiverGenericFactories.Concat(ReceiverCommads).ToArray(), CapabilityType.Receiver, logger);
        }

        /// <summary>
        /// Instance method because the write-memory factory needs MemoryBankProperties.
        /// </summary>
        private ICapabilityConstrainedContainer CreateSystemContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // SystemWriteMemoryCommandFactory receives the Programming payload limit and its own
            // SuppliedMemoryBankPropertyProvider over the same table given to the public provider.
            // SystemGetMemoryTargetsCommandFactory receives MemorySpacesDictionary.
            List<IHasCapabilityBit> systemGenericFactories = new List<IHasCapabilityBit>()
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
                new SystemGetMemoryTargetsCommandFactory(MemorySpacesDictionary),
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.System)
            };
            List<IHasCapabilityBit> systemCommands = new List<IHasCapabilityBit>()
            {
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
                new SystemSetTestModeCommand()
            };

            return new CapabilityConstrainedContainer(systemGenericFactories.Concat(systemCommands).ToArray(), CapabilityType.System, logger);
        }

        /// <summary>
        /// Static. Five factories plus the EmergencyManagement capability factory, and six
        /// argument-free commands.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateEmergencyManagementContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> emergencyManagementGenericFactories = new List<IHasCapabilityBit>()
            {
                new EmergencyManagementNoOperationCommandFactory(),
                new EmergencyManagementReadStatusCommandFactory(),
                new EmergencyManagementGetControlFlagsCommandFactory(),
                new EmergencyManagementSetControlFlagsCommandFactory(),
                new EmergencyManagementEnqueueEventCommandFactory(),
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.EmergencyManagement)
            };
            List<IHasCapabilityBit> emergencyManagementCommands = new List<IHasCapabilityBit>()
            {
                new EmergencyManagementNoOperationCommand(),
                new EmergencyManagementReadStatusCommand(),
                new EmergencyManagementGetControlFlagsCommand(),
                new EmergencyManagementSetControlFlagsCommand(),
                new EmergencyManagementEnqueueEventCommand(),
                new ReadEmergencyManagementCapabilitiesCommand()
            };

            return new CapabilityConstrainedContainer(emergencyManagementGenericFactories.Concat(emergencyManagementCommands).ToArray(), CapabilityType.EmergencyManagement, logger);
        }

        /// <summary>
        /// Registers the event query, subscription and wake-up commands with their factories. This
        /// is separate from EnsSubscriptionManager, which subscribes through the Services member
        /// given to it in the constructor.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateEventNotificationServiceContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> eventNotificationServiceGenericFactories = new List<IHasCapabilityBit>()
            {
                new EventNotificationServiceNoOperationCommandFactory(),
                new EventNotificationServiceReadEventCapabilitiesCommandFactory(),
                new EventNotificationServiceReadStatusCommandFactory(),
                new EventNotificationServiceReadSubscriptionsCommandFactory(),
                new SubscribeToEventNotificationsCommandFactory(),
                new EventNotificationServiceSetWakeupPeriodCommandFactory(),
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.EventNotificationService)
            };

            List<IHasCapabilityBit> eventNotificationServiceCommands = new List<IHasCapabilityBit>()
            {
                new EventNotificationServiceNoOperationCommand(),
                new EventNotificationServiceReadEventCapabilitiesCommand(),
                new EventNotificationServiceReadStatusCommand(),
                new ReadEventNotificationServiceCapabilitiesCommand(),
                new EventNotificationServiceReadSubscriptionsCommand(),
                new SubscribeToEventNotificationsCommand(),
                new EventNotificationServiceSetWakeupPeriodCommand()
            };

            return new CapabilityConstrainedContainer(eventNotificationServiceGenericFactories.Concat(eventNotificationServiceCommands).ToArray(), CapabilityType.EventNotificationService, logger);
        }

        /// <summary>
        /// Static. The only command given an argument is AudioSetControlFlagsCommand, which
        /// receives the logger.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateAudioContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> audioGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Audio)
            };

            List<IHasCapabilityBit> audioCommands = new List<IHasCapabilityBit>()
            {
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
                new AudioStartAdcCalibrationCommandV2()
            };

            return new CapabilityConstrainedContainer(audioGenericFactories.Concat(audioCommands).ToArray(), CapabilityType.Audio, logger);
        }

        /// <summary>
        /// Static. Thirteen factories plus the NearFieldMagneticInduction capability factory, and
        /// thirteen argument-free commands.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateNfmiContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> nfmiGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.NearFieldMagneticInduction)
            };

            List<IHasCapabilityBit> nfmiCommands = new List<IHasCapabilityBit>()
            {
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
                new NfmiSetSwitchMatrixOutputValueCommand()
            };

            return new CapabilityConstrainedContainer(nfmiGenericFactories.Concat(nfmiCommands).ToArray(), CapabilityType.NearFieldMagneticInduction, logger);
        }

        /// <summary>
        /// Instance method because the package control and image segment log commands need
        /// CommandProcessor.
        /// </summary>
        private ICapabilityConstrainedContainer CreateFileSystemContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            // Kept in variables because each factory goes both into the factory list and into its
            // command; both factories also receive the logger.
            var readDfuPackageControlParcelsFileCommandFactory = new ReadDfuPackageControlParcelsFileCommandFactory(logger);
            var readImageSegmentLogFileCommandFactory = new ReadImageSegmentLogFileCommandFactory(logger);

            List<IHasCapabilityBit> applicationFileSystemGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.ApplicationFileSystem)
            };

            List<IHasCapabilityBit> applicationFileSystemCommands = new List<IHasCapabilityBit>()
            {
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
                new ReadDfuPackageControlParcelsFileCommand(readDfuPackageControlParcelsFileCommandFactory, CommandProcessor),
                new ReadImageSegmentLogFileCommand(readImageSegmentLogFileCommandFactory, CommandProcessor)
            };

            return new CapabilityConstrainedContainer(applicationFileSystemGenericFactories.Concat(applicationFileSystemCommands).ToArray(), CapabilityType.ApplicationFileSystem, logger);
        }

        /// <summary>
        /// Instance method. It stores the interface version command for Dispose, and several
        /// factories are built on Services.Programming.Lpi members, which the main constructor has
        /// already created.
        /// </summary>
        private ICapabilityConstrainedContainer CreateParameterInterfaceContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            var writeCompressedParametersCommandFactory = new WriteCompressedParametersCommandFactory(logger);
            var writeParametersCommandFactory = new WriteParametersCommandFactory(logger);
            // Written with its namespace, matching the declared type of the field it is stored in.
            _readDeviceParameterInterfaceVersionCommand = new Commands.Implementations.LPI.ReadDeviceParameterInterfaceVersionCommand();

            // The minimum-element and logical-parameter factories wrap service members: get
            // parameters, get compressed parameters, set parameters, and set compressed parameters
            // V1a.
            List<IHasCapabilityBit> lpiGenericFactories = new List<IHasCapabilityBit>()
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
                new CopyGroupsByIdCommandFactory()
            };

            // The LPI capability factory is picked inside this command list. Because both lists
            // are joined into one array, its position does not change which container holds it.
            List<IHasCapabilityBit> lpiCommands = new List<IHasCapabilityBit>()
            {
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
                new ReadParameterInterfaceCapabilitiesCommand()
            };

            return new CapabilityConstrainedContainer(lpiGenericFactories.Concat(lpiCommands).ToArray(), CapabilityType.LogicalParameterInterface, logger);
        }

        /// <summary>
        /// Static. Registers both the original and the V2 forms of the start, stop and record-count
        /// requests, each with its own factory.
        /// </summary>
        private static ICapabilityConstrainedContainer CreateMultimodalContainer(ICategorizedLogger logger, IReadOnlyList<ICapabilitiesCommandFactory> capabilityFactories)
        {
            List<IHasCapabilityBit> multimodalGenericFactories = new List<IHasCapabilityBit>()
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
                capabilityFactories.Single(x => x.CapabilityType == CapabilityType.Multimodal)
            };

            List<IHasCapabilityBit> multimodalCommands = new List<IHasCapabilityBit>()
            {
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
                new MultimodalReadNumberOfRecordsAvailableCommandV2()
            };

            return new CapabilityConstrainedContainer(multimodalGenericFactories.Concat(multimodalCommands).ToArray(), CapabilityType.Multimodal, logger);
        }

        #region Builder Interface Implementation
        /// <summary>
        /// Explicit interface implementation, reachable only through an IBuildDependentCommandSet
        /// reference. It forwards all three arguments unchanged to the base Protocol
        /// implementation.
        /// </summary>
        DependencyResolvingContainer IBuildDependentCommandSet.BuildDependentCommandSet(object[] commands, ICategorizedLogger logger, object[] privateCommands) => base.BuildDependentCommandSet(commands, logger, privateCommands);
        #endregion Builder Interface Implementation
    }
}
