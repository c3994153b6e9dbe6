/*
 * Exposes the device-level command set and its subsystems behind one object: the constructor
 * builds every subsystem from the same command processor, capability sets and logger. Device-level
 * command objects are built on first property access through ThreadSafe.LazyInit, and some are
 * registered with the cacheable command registry as they are built. The programming-mode helpers
 * turn the device's return code into a bool or an exception. The nested wrapper classes pass
 * Service, IsProgrammingLockRequired and CommandBytes through to an inner command and change only
 * how the response is decoded. One wrapper turns an all-zero inactive firmware version into null;
 * the other parses two fitting-compatibility layouts and stores one of them in a cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Serves both the public and the internal device sub-service interfaces, so the InternalExec…
    /// and InternalGet… commands are reachable only through IInternalDeviceSubService.
    /// </summary>
    internal class DeviceSubService : IDeviceSubService, IInternalDeviceSubService
    {
        #region Subsystems

        /// <summary>
        /// Each subsystem property is assigned once in the constructor and never replaced, so every
        /// caller shares the same subsystem instances and their command processor.
        /// </summary>
        public IAudioSubsystem Audio { get; }
        public IDebugSubsystem Debug { get; }
        public IDeviceFirmwareUpdateSubsystem DeviceFirmwareUpdate { get; }
        public IEmergencyManagementSubsystem EmergencyManagement { get; }
        public IEventNotificationSubsystem EventNotification { get; }
        public IInertialMeasurementUnitSubsystem InertialMeasurementUnit { get; }
        public IIsochronousStreamingSubsystem IsochronousStreaming { get; }
        public IMultimodalSubsystem Multimodal { get; }
        public INfmiSubsystem Nfmi { get; }
        public IRfSubsystem RF { get; }
        public IReceiverSubsystem Receiver { get; }
        public ISmartRemindersSubsystem SmartReminders { get; }
        public ISystemSubsystem System { get; }
        public IUserInterfaceSubsystem UserInterface { get; }

        #endregion

        #region InternalDevices

        /// <summary>
        /// Each internal command is built on first access from the processor, the device capability
        /// set and the logger captured in the constructor. The backing field is passed by ref to
        /// ThreadSafe.LazyInit, so the property returns whatever instance that field ends up
        /// holding.
        /// </summary>
        public IInternalDevExecAftCmdV1Command InternalExecAftCmdV1 => ThreadSafe.LazyInit(ref _internalExecAftCmdV1Command, () => new InternalDevExecAftCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecAudCmdV1Command InternalExecAudCmdV1 => ThreadSafe.LazyInit(ref _internalExecAudCmdV1Command, () => new InternalDevExecAudCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecDebugCmdV1Command InternalExecDebugCmdV1 => ThreadSafe.LazyInit(ref _internalExecDebugCmdV1Command, () => new InternalDevExecDebugCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecDfuCmdV1Command InternalExecDfuCmdV1 => ThreadSafe.LazyInit(ref _internalExecDfuCmdV1Command, () => new InternalDevExecDfuCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecEmCmdV1Command InternalExecEmCmdV1 => ThreadSafe.LazyInit(ref _internalExecEmCmdV1Command, () => new InternalDevExecEmCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecEnsCmdV1Command InternalExecEnsCmdV1 => ThreadSafe.LazyInit(ref _internalExecEnsCmdV1Command, () => new InternalDevExecEnsCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecImuCmdV1Command InternalExecImuCmdV1 => ThreadSafe.LazyInit(ref _internalExecImuCmdV1Command, () => new InternalDevExecImuCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecMmCmdV1Command InternalExecMmCmdV1 => ThreadSafe.LazyInit(ref _internalExecMmCmdV1Command, () => new InternalDevExecMmCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecNfmiCmdV1Command InternalExecNfmiCmdV1 => ThreadSafe.LazyInit(ref _internalExecNfmiCmdV1Command, () => new InternalDevExecNfmiCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecRfCmdV1Command InternalExecRfCmdV1 => ThreadSafe.LazyInit(ref _internalExecRfCmdV1Command, () => new InternalDevExecRfCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecRicCmdV1Command InternalExecRicCmdV1 => ThreadSafe.LazyInit(ref _internalExecRicCmdV1Command, () => new InternalDevExecRicCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecSrCmdV1Command InternalExecSrCmdV1 => ThreadSafe.LazyInit(ref _internalExecSrCmdV1Command, () => new InternalDevExecSrCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecSysCmdV1Command InternalExecSysCmdV1 => ThreadSafe.LazyInit(ref _internalExecSysCmdV1Command, () => new InternalDevExecSysCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IInternalDevExecUiCmdV1Command InternalExecUiCmdV1 => ThreadSafe.LazyInit(ref _internalExecUiCmdV1Command, () => new InternalDevExecUiCmdV1Command(_commandProcessor, _deviceCapabilities, _logger));
        /// <summary>
        /// The public GetFittingCompatibilityV1 wrapper reads this property when it is first built,
        /// so the internal command is created no later than the wrapper.
        /// </summary>
        public IInternalDevGetFittingCompatibilityV1Command InternalGetFittingCompatibilityV1 => ThreadSafe.LazyInit(ref _internalGetFittingCompatibilityV1Command, () => new InternalDevGetFittingCompatibilityV1Command(_commandProcessor, _deviceCapabilities, _logger));
        /// <summary>
        /// GetInactiveFirmwareVersionV1 reads this property inside its own factory and wraps the
        /// instance it gets.
        /// </summary>
        public IInternalDevGetInactiveFirmwareVersionV1Command InternalGetInactiveFirmwareVersionV1 => ThreadSafe.LazyInit(ref _internalGetInactiveFirmwareVersionV1Command, () => new InternalDevGetInactiveFirmwareVersionV1Command(_commandProcessor, _deviceCapabilities, _logger));

        #endregion

        #region Subsystem-level commands and command creators

        /// <summary>
        /// Builds a command object from RequestProgrammingModeV1a without sending it, so a caller
        /// can hand it to a command processor itself. The returned bool comes from
        /// EnterExitProgrammingModeCommand.DecodeResponse, which yields false for any return code
        /// other than Success.
        /// </summary>
        public IPiccoloCommand<bool> CreateEnterProgrammingModeCommand(bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout = false)
        {
            return new EnterExitProgrammingModeCommand(RequestProgrammingModeV1a.CreateCommand(RequestProgrammingModeRequestsV1.Enter, forceReinitOnWirelessReconnectionTimeout, forceExitProgrammingModeOnWirelessInactivityTimeout), _logger);
        }

        /// <summary>
        /// The exit request sends false for both timeout flags, because they only apply when
        /// entering.
        /// </summary>
        public IPiccoloCommand<bool> CreateExitProgrammingModeCommand()
        {
            return new EnterExitProgrammingModeCommand(RequestProgrammingModeV1a.CreateCommand(RequestProgrammingModeRequestsV1.Exit, false, false), _logger);
        }

        /// <summary>
        /// Unlike CreateEnterProgrammingModeCommand, this goes through the V1 request command and
        /// awaits its typed return code. Any code other than Success, such as a refusal, becomes
        /// false rather than an exception.
        /// </summary>
        public async Task<bool> EnterProgrammingModeAsync(bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout = false, CancellationToken cancellationToken = default)
        {
            var result = await RequestProgrammingModeV1.RequestProgrammingModeAsync(RequestProgrammingModeRequestsV1.Enter, forceReinitOnWirelessReconnectionTimeout, forceExitProgrammingModeOnWirelessInactivityTimeout, cancellationToken)
                .ConfigureAwait(false);
            return result == RequestProgrammingModeReturnCodesV2.Success;
        }

        /// <summary>
        /// Exiting has no bool result: a code other than Success throws InvalidOperationException.
        /// Entering reports the same condition by returning false.
        /// </summary>
        public async Task ExitProgrammingModeAsync(CancellationToken cancellationToken = default)
        {
            var result = await RequestProgrammingModeV1.RequestProgrammingModeAsync(RequestProgrammingModeRequestsV1.Exit, false, false, cancellationToken)
                .ConfigureAwait(false);
            if (result != RequestProgrammingModeReturnCodesV2.Success)
            {
                throw new InvalidOperationException("The aid failed to exit programming mode.");
            }
        }

        /// <summary>
        /// The wrapper is built around the instance returned by
        /// InternalGetInactiveFirmwareVersionV1. Reading this property therefore also creates that
        /// internal command if it does not exist yet.
        /// </summary>
        public IDevGetInactiveFirmwareVersionV1Command GetInactiveFirmwareVersionV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getInactiveFirmwareCommand, () => new DevGetInactiveFirmwareVersionV1Command(_commandProcessor, InternalGetInactiveFirmwareVersionV1));
            }
        }

        /// <summary>
        /// The wrapper keeps its own response cache. It is registered with the command registry
        /// inside the factory, so registration is tied to the construction of the instance LazyInit
        /// stores.
        /// </summary>
        public IDevGetFittingCompatibilityV1Command GetFittingCompatibilityV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getFittingCompatibilityV1, () =>
                {
                    var command = new GetFittingCompatibilityV1Command(InternalGetFittingCompatibilityV1, _commandProcessor);
                    _commandRegistry.RegisterCacheableCommand(command);
                    return command;
                });
            }
        }

        #endregion

        /// <summary>
        /// All fields the lazy properties depend on are assigned here before any subsystem is
        /// built. Subsystems receive differing argument sets: some get the device capability set
        /// plus their own capabilities, some only their own, Multimodal and UserInterface also get
        /// the registry, and only System gets the maximum programming-service payload size.
        /// </summary>
        public DeviceSubService(Version protocolVersion,
                          IPiccoloCommandProcessor commandProcessor,
                          ICacheableCommandRegistry commandRegistry,
                          IPiccoloCommandCapabilities commandCapabilities,
                          ICategorizedLogger logger,
                          int maximumProgrammingServicePayloadSize)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _commandRegistry = commandRegistry;
            // Only the device capability set is kept. Every lazily built device command receives
            // this same ISet<int> instance.
            _deviceCapabilities = commandCapabilities.DeviceCapabilities;
            _logger = logger;
            Audio = new AudioSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, commandCapabilities.AudioCapabilities, logger);
            Debug = new DebugSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, commandCapabilities.DebugCapabilities, logger);
            DeviceFirmwareUpdate = new DeviceFirmwareUpdateSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, commandCapabilities.DeviceFirmwareUpdateCapabilities, logger);
            EmergencyManagement = new EmergencyManagementSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.EmergencyManagementCapabilities, logger);
            EventNotification = new EventNotificationSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.EventNotificationCapabilities, logger);
            InertialMeasurementUnit = new InertialMeasurementUnitSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.InertialMeasurementUnitCapabilities, logger);
            IsochronousStreaming = new IsochronousStreamingSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, logger);
            Multimodal = new MultimodalSubsystem(_protocolVersion, _commandProcessor, commandRegistry, commandCapabilities.MultimodalCapabilities, logger);
            Nfmi = new NfmiSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, commandCapabilities.NfmiCapabilities, logger);
            RF = new RfSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.RfCapabilities, logger);
            Receiver = new ReceiverSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.ReceiverCapabilities, logger);
            SmartReminders = new SmartRemindersSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.SmartRemindersCapabilities, logger);
            System = new SystemSubsystem(_protocolVersion, _commandProcessor, commandCapabilities.DeviceCapabilities, commandCapabilities.SystemCapabilities, logger, maximumProgrammingServicePayloadSize);
            UserInterface = new UserInterfaceSubsystem(_protocolVersion, _commandProcessor, commandRegistry, commandCapabilities.DeviceCapabilities, commandCapabilities.UserInterfaceCapabilities, logger);
        }

        /// <summary>
        /// Adapts a RequestProgrammingModeV1a command to IPiccoloCommand&lt;bool&gt;: it sends the
        /// inner command's bytes unchanged and collapses its return code to success or failure.
        /// </summary>
        private class EnterExitProgrammingModeCommand : IPiccoloCommand<bool>
        {
            private readonly IPiccoloCommand<RequestProgrammingModeReturnCodesV2> _internalCommand;
            private readonly ICategorizedLogger _logger;

            public EnterExitProgrammingModeCommand(IPiccoloCommand<RequestProgrammingModeReturnCodesV2> internalCommand, ICategorizedLogger logger)
            {
                _internalCommand = internalCommand;
                _logger = logger;
            }

            #region IPiccoloCommand<bool> Members

            /// <summary>
            /// The inner decode sets remainingBytes, so the trailing-byte handling matches the
            /// inner command. A non-Success code is logged as a warning with its value and reported
            /// as false rather than thrown.
            /// </summary>
            public bool DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                var returnCode = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                if (returnCode != RequestProgrammingModeReturnCodesV2.Success)
                {
                    _logger.Warn(FormattableString.Invariant($"The aid returned error code {returnCode} while executing DevRequestProgrammingModeV1a."));
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Service, lock requirement and bytes are taken from the inner command, so a processor
            /// runs the wrapper exactly as it would run the inner command.
            /// </summary>
            public PiccoloServiceType Service => _internalCommand.Service;
            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
            #endregion
        }

        #region FirmwareSubsystem commands

        /// <summary>
        /// Backing fields for the lazily built commands stay null until their property is first
        /// read.
        /// </summary>
        private IDevForceExceptionV1Command _forceExceptionV1Command;
        private IDevForceExceptionV1aCommand _forceExceptionV1aCommand;
        private IDevGetAccessPointCapabilitiesV1Command _getAccessPointCapabilitiesV1Command;
        private IDevGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IDevGetConnectedDeviceIdCapabilitiesV1Command _getConnectedDeviceIdCapabilitiesV1Command;
        private IDevGetEnumCapabilitiesV1Command _getEnumCapabilitiesV1Command;
        private IDevGetExceptionV1Command _getExceptionV1Command;
        private IDevGetExceptionV2Command _getExceptionV2Command;
        private IDevGetFirmwareVersionV1Command _getFirmwareVersionV1Command;
        private IDevGetForceExceptionCapabilitiesV1Command _getForceExceptionCapabilitiesV1Command;
        private IDevGetProtocolVersionV1Command _getProtocolVersionV1Command;
        private IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command _getQueryableEnumerationDefinitionsCapabilitiesV1Command;
        private IDevGetStatusV1Command _getStatusV1Command;
        private IDevGetVersionInfoV1Command _getVersionInfoV1Command;
        private IDevNoOpV1Command _noOpV1Command;
        private IDevRequestProgrammingModeV1Command _requestProgrammingModeV1Command;
        private IDevRequestProgrammingModeV1aCommand _requestProgrammingModeV1aCommand;
        private IInternalDevExecAftCmdV1Command _internalExecAftCmdV1Command;
        private IInternalDevExecAudCmdV1Command _internalExecAudCmdV1Command;
        private IInternalDevExecDebugCmdV1Command _internalExecDebugCmdV1Command;
        private IInternalDevExecDfuCmdV1Command _internalExecDfuCmdV1Command;
        private IInternalDevExecEmCmdV1Command _internalExecEmCmdV1Command;
        private IInternalDevExecEnsCmdV1Command _internalExecEnsCmdV1Command;
        private IInternalDevExecImuCmdV1Command _internalExecImuCmdV1Command;
        private IInternalDevExecMmCmdV1Command _internalExecMmCmdV1Command;
        private IInternalDevExecNfmiCmdV1Command _internalExecNfmiCmdV1Command;
        private IInternalDevExecRfCmdV1Command _internalExecRfCmdV1Command;
        private IInternalDevExecRicCmdV1Command _internalExecRicCmdV1Command;
        private IInternalDevExecSrCmdV1Command _internalExecSrCmdV1Command;
        private IInternalDevExecSysCmdV1Command _internalExecSysCmdV1Command;
        private IInternalDevExecUiCmdV1Command _internalExecUiCmdV1Command;
        private IInternalDevGetFittingCompatibilityV1Command _internalGetFittingCompatibilityV1Command;
        private IInternalDevGetInactiveFirmwareVersionV1Command _internalGetInactiveFirmwareVersionV1Command;
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICacheableCommandRegistry _commandRegistry;
        /// <summary>
        /// The device capability set taken from commandCapabilities.DeviceCapabilities in the
        /// constructor and handed to each device-level command.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// These two fields hold the concrete nested wrapper types rather than interfaces, and they
        /// are filled by the GetInactiveFirmwareVersionV1 and GetFittingCompatibilityV1 properties.
        /// </summary>
        private DevGetInactiveFirmwareVersionV1Command _getInactiveFirmwareCommand;
        private GetFittingCompatibilityV1Command _getFittingCompatibilityV1;

        /// <summary>
        /// Plain device commands: each is built on first read from the shared processor, capability
        /// set and logger, and none of them is registered with the registry.
        /// </summary>
        public IDevForceExceptionV1Command ForceExceptionV1 => ThreadSafe.LazyInit(ref _forceExceptionV1Command, () => new DevForceExceptionV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevForceExceptionV1aCommand ForceExceptionV1a => ThreadSafe.LazyInit(ref _forceExceptionV1aCommand, () => new DevForceExceptionV1aCommand(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetAccessPointCapabilitiesV1Command GetAccessPointCapabilitiesV1 => ThreadSafe.LazyInit(ref _getAccessPointCapabilitiesV1Command, () => new DevGetAccessPointCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new DevGetCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetConnectedDeviceIdCapabilitiesV1Command GetConnectedDeviceIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getConnectedDeviceIdCapabilitiesV1Command, () => new DevGetConnectedDeviceIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetEnumCapabilitiesV1Command GetEnumCapabilitiesV1 => ThreadSafe.LazyInit(ref _getEnumCapabilitiesV1Command, () => new DevGetEnumCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetExceptionV1Command GetExceptionV1 => ThreadSafe.LazyInit(ref _getExceptionV1Command, () => new DevGetExceptionV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetExceptionV2Command GetExceptionV2 => ThreadSafe.LazyInit(ref _getExceptionV2Command, () => new DevGetExceptionV2Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// This command is registered with the cacheable command registry at the moment it is
        /// built.
        /// </summary>
        public IDevGetFirmwareVersionV1Command GetFirmwareVersionV1 => ThreadSafe.LazyInit(ref _getFirmwareVersionV1Command, () =>
        {
            var command = new DevGetFirmwareVersionV1Command(_commandProcessor, _deviceCapabilities, _logger);
            _commandRegistry.RegisterCacheableCommand(command);
            return command;
        });

        public IDevGetForceExceptionCapabilitiesV1Command GetForceExceptionCapabilitiesV1 => ThreadSafe.LazyInit(ref _getForceExceptionCapabilitiesV1Command, () => new DevGetForceExceptionCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// Registered with the registry at creation, as GetFirmwareVersionV1 is.
        /// </summary>
        public IDevGetProtocolVersionV1Command GetProtocolVersionV1 => ThreadSafe.LazyInit(ref _getProtocolVersionV1Command, () =>
        {
            var command = new DevGetProtocolVersionV1Command(_commandProcessor, _deviceCapabilities, _logger);
            _commandRegistry.RegisterCacheableCommand(command);

            return command;
        });

        public IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command GetQueryableEnumerationDefinitionsCapabilitiesV1 => ThreadSafe.LazyInit(ref _getQueryableEnumerationDefinitionsCapabilitiesV1Command, () => new DevGetQueryableEnumerationDefinitionsCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new DevGetStatusV1Command(_commandProcessor, _deviceCapabilities, _logger));
        /// <summary>
        /// Also registered with the registry at creation.
        /// </summary>
        public IDevGetVersionInfoV1Command GetVersionInfoV1 => ThreadSafe.LazyInit(ref _getVersionInfoV1Command, () =>
        {
            var command = new DevGetVersionInfoV1Command(_commandProcessor, _deviceCapabilities, _logger);
            _commandRegistry.RegisterCacheableCommand(command);

            return command;
        });

        public IDevNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new DevNoOpV1Command(_commandProcessor, _deviceCapabilities, _logger));
        /// <summary>
        /// RequestProgrammingModeV1 is used by EnterProgrammingModeAsync and
        /// ExitProgrammingModeAsync. RequestProgrammingModeV1a is used by the two
        /// Create…ProgrammingModeCommand methods.
        /// </summary>
        public IDevRequestProgrammingModeV1Command RequestProgrammingModeV1 => ThreadSafe.LazyInit(ref _requestProgrammingModeV1Command, () => new DevRequestProgrammingModeV1Command(_commandProcessor, _deviceCapabilities, _logger));
        public IDevRequestProgrammingModeV1aCommand RequestProgrammingModeV1a => ThreadSafe.LazyInit(ref _requestProgrammingModeV1aCommand, () => new DevRequestProgrammingModeV1aCommand(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// Public face of the internal inactive-firmware-version command. It keeps no cache, and it
        /// reports support from the internal command's IsSupported.
        /// </summary>
        private class DevGetInactiveFirmwareVersionV1Command : IDevGetInactiveFirmwareVersionV1Command
        {
            private readonly IPiccoloCommandProcessor _commandProcessor;
            private readonly IInternalDevGetInactiveFirmwareVersionV1Command _internalCommand;

            public DevGetInactiveFirmwareVersionV1Command(IPiccoloCommandProcessor commandProcessor, IInternalDevGetInactiveFirmwareVersionV1Command internalCommand)
            {
                _commandProcessor = commandProcessor;
                _internalCommand = internalCommand;
            }

            public bool IsSupported => _internalCommand.IsSupported;

            /// <summary>
            /// Each call builds a new wrapped command and runs it on the processor, so every call
            /// reaches the device.
            /// </summary>
            public async Task<FirmwareVersion> GetInactiveFirmwareVersionAsync()
            {
                return await _commandProcessor.ExecuteCommandAsync(CreateCommand()).ConfigureAwait(false);
            }

            /// <summary>
            /// The inner CreateCommand supplies the bytes. The wrapper changes only the decoding of
            /// the reply.
            /// </summary>
            public IPiccoloCommand<FirmwareVersion> CreateCommand()
            {
                return new WrappedCommand(_internalCommand.CreateCommand());
            }

            /// <summary>
            /// Filters one reply value out of the inner command's decoded FirmwareVersion and
            /// passes everything else through unchanged.
            /// </summary>
            private class WrappedCommand : IPiccoloCommand<FirmwareVersion>
            {
                private readonly IPiccoloCommand<FirmwareVersion> _internalCommand;

                public WrappedCommand(IPiccoloCommand<FirmwareVersion> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                public FirmwareVersion DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    // remainingBytes comes from the inner decode even when this method then
                    // returns null, so the bytes consumed are the same in both cases.
                    var result = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);

                    // Some aid FWs will return zeroes instead of an exception FP in response to this command, and the DecodeResponse
                    // in the underlying command will treat that as a valid response. Get around that by returning null from
                    // DecodeResponse when there are zeroes in the response instead, so that the client won't receive bad data and
                    // so that callers can check IsSupported and get the right answer.
                    if (result.Platform == 0 && result.Program == 0 && result.Milestone == 0 && result.Revision == 0 && result.Build == 0)
                    {
                        return null;
                    }

                    return result;
                }

                public PiccoloServiceType Service => _internalCommand.Service;
                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
            }
        }

        /// <summary>
        /// Public fitting-compatibility command with a single cached FirmwareConfigurationVersion.
        /// It implements ICommandWithCachedResponse so that ClearCachedResponse is reachable
        /// through that interface.
        /// </summary>
        private class GetFittingCompatibilityV1Command : IDevGetFittingCompatibilityV1Command, ICommandWithCachedResponse
        {
            private readonly IInternalDevGetFittingCompatibilityV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;
            /// <summary>
            /// Null means nothing is cached, and GetFittingCompatibilityAsync then goes to the
            /// device.
            /// </summary>
            private FirmwareConfigurationVersion _cachedResponse = null;

            public GetFittingCompatibilityV1Command(IInternalDevGetFittingCompatibilityV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported => _internalCommand.IsSupported;

            /// <summary>
            /// Returns the cached value unless forceRead is true or nothing is cached. A forced
            /// read still goes through CreateCommand, so a six-byte-or-longer reply replaces the
            /// cache. Example: a first call decodes 05 00 09 07 2E 0E and caches it, a second call
            /// returns that object without I/O, and a call with forceRead true reads again and
            /// overwrites it.
            /// </summary>
            public async Task<FirmwareConfigurationVersion> GetFittingCompatibilityAsync(bool forceRead = false)
            {
                if (!forceRead && _cachedResponse != null)
                {
                    return _cachedResponse;
                }

                return await _commandProcessor.ExecuteCommandAsync(CreateCommand()).ConfigureAwait(false);
            }

            public IPiccoloCommand<FirmwareConfigurationVersion> CreateCommand()
            {
                // The lambda writes this instance's _cachedResponse, so any command made here
                // fills the cache when it is decoded, even one that a caller executes on its own
                // processor.
                return new WrappedCommand(_internalCommand.CreateCommand(), v => _cachedResponse = v);
            }

            /// <summary>
            /// Decodes the reply of an inner command typed as returning byte[] directly from the
            /// raw segment. The inner command supplies only the service, lock flag and bytes.
            /// </summary>
            private class WrappedCommand : IPiccoloCommand<FirmwareConfigurationVersion>
            {
                private readonly IPiccoloCommand<byte[]> _internalCommand;
                private readonly Action<FirmwareConfigurationVersion> _cacheResult;

                public WrappedCommand(IPiccoloCommand<byte[]> internalCommand, Action<FirmwareConfigurationVersion> cacheResult)
                {
                    _internalCommand = internalCommand;
                    _cacheResult = cacheResult;
                }

                /// <summary>
                /// The first byte is treated as a length prefix: it decides how many bytes count as
                /// consumed, and the total count decides which layout is parsed.
                /// </summary>
                public FirmwareConfigurationVersion DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    // This is from the result of an XUA aid:
                    /*
                     *
                            Passed TC 1: Empty response
                            0x:
                            (responseFromAidSegment len: 0)
                     */
                    if (responseFromAid.Count < 1)
                    {
                        // An empty reply has no length byte to read, so it is rejected before
                        // GetItem(0) is used.
                        throw new InvalidOperationException("Aid returned result of incorrect length: " + responseFromAid.ToHexString(" "));
                    }

                    // Acceptable response, consume the length
                    var numBytesConsumed = (int)responseFromAid.GetItem(0) + 1;
                    // A length byte larger than the data present throws. For example, with five
                    // bytes and a first byte of 5, 5 + 1 = 6 > 5, so this throws before the
                    // five-byte branch is reached. With a first byte of 4, 4 + 1 = 5 fits.
                    if (responseFromAid.Count < numBytesConsumed)
                    {
                        throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
                    }

                    // Set before the layout is chosen, so both branches report the same remainder.
                    // Example: for 00 00 4B 00 00 the first byte is 0, one byte is consumed and
                    // four remain, although the branch below decodes all five.
                    remainingBytes = responseFromAid.Skip(numBytesConsumed);

                    // An exact five-byte reply is read positionally from index 0, with the first
                    // byte taken as platform rather than as a length. This branch returns without
                    // calling _cacheResult, so the value is not stored and later calls read the
                    // device again.
                    if (responseFromAid.Count == 5)
                    {
                        // This is from the result of a Parrot (P0xx) aid:
                        /*
                         * 
                                Passed TC 0: DevGetFittingCompatibilityV1Command returns FirmwareConfigurationVersion based on aid FP response
                                0x: 00 00 4B 00 00
                                (responseFromAidSegment len: 5)
                                (decoded FirmwareConfigurationVersion: 0-0-75-0-x)
                                4B is 75, the Fitting Compatibility in this aid's FW representation.
                         */
                        var platform = responseFromAid.GetItem(0);
                        var program = responseFromAid.GetItem(1);
                        var milestone = responseFromAid.GetItem(2); // The fitting compatibility number pre-11.0 was in the milestone here
                        var revision = responseFromAid.GetItem(3);
                        var build = responseFromAid.GetItem(4);

                        return new FirmwareConfigurationVersion(platform, program, milestone, revision, build);
                    }

                    // Anything that reaches here is longer than five bytes, or shorter but already
                    // rejected. It must also declare at least five payload bytes. Example: 03
                    // followed by five bytes throws here, while 05 followed by five bytes passes.
                    if (responseFromAid.Count < 6 || responseFromAid.GetItem(0) < 5)
                    {
                        // This is simply a sanity check. If we made it this far, there should be this much.
                        throw new InvalidOperationException("The aid returned an unexpected length in response to a GetFittingCompatibilityVersion command: " + responseFromAid.ToHexString(" "));
                    }

                    // This is from the result of a Miracle (M0xx) aid:
                    /*
                     * 
                        Passed TC 2: DevGetFittingCompatibilityV1Command returns FirmwareConfigurationVersion based on aid FP response
                        0x: 05 00 09 07 2E 0E
                        (responseFromAidSegment len: 6)
                        (decoded FirmwareConfigurationVersion: 0-9-7-46-14)
                     */
                    // Skip response[0] (the number of bytes in the firmware configuration version

                    var modelCompatibilityValue = responseFromAid.GetItem(1);
                    // Bytes 1 to 5 fill the FirmwareConfigurationVersion constructor in order. Any
                    // bytes past index 5 are covered by the length byte but not decoded.
                    var minor = responseFromAid.GetItem(2);
                    var major = responseFromAid.GetItem(3);
                    var dbgMinor = responseFromAid.GetItem(4);
                    var dbgMajor = responseFromAid.GetItem(5);
                    var cachedResponse = new FirmwareConfigurationVersion(modelCompatibilityValue, minor, major, dbgMinor, dbgMajor);
                    // Only this layout updates the owner's cache through the callback given in
                    // CreateCommand.
                    _cacheResult(cachedResponse);

                    return cachedResponse;
                }

                /// <summary>
                /// The request bytes and routing come from the inner command, so only response
                /// handling differs from it.
                /// </summary>
                public PiccoloServiceType Service => _internalCommand.Service;
                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
            }

            /// <summary>
            /// After this runs, the next GetFittingCompatibilityAsync reads the device even without
            /// forceRead.
            /// </summary>
            public void ClearCachedResponse()
            {
                _cachedResponse = null;
            }
        }

        #endregion
    }
}
