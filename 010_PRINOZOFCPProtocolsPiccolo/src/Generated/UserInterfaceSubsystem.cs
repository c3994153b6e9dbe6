/*
 * Gives access to a fixed set of user-interface commands, building each command object when its
 * property is read and keeping it in a private field. The constructor only stores the protocol
 * version, command processor, cacheable-command registry, two capability sets and logger. Every
 * property passes its backing field by reference, together with a factory lambda, to
 * ThreadSafe.LazyInit and returns the result. All commands share one processor and one logger, and
 * each gets either the device or the user-interface capability set. Five commands also get the
 * protocol version, and only the feature-id capabilities command is registered with the registry.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Holds no per-call logic of its own. Any protocol behavior lives in the command classes, and
    /// the code here only decides which shared dependencies each command is constructed with.
    /// </summary>
    internal class UserInterfaceSubsystem : IUserInterfaceSubsystem
    {
        /// <summary>
        /// Handed only to five factories: accessory streaming volume, adaptive tuning V1 and the
        /// streaming control state V1, V1a and V1b commands. The other commands are built without
        /// it, so giving another command the version means changing its factory lambda here.
        /// </summary>
        private readonly System.Version _protocolVersion;
        /// <summary>
        /// One processor instance is passed to every command this class builds. The class itself
        /// never calls it, so all traffic goes through the command objects.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Read only inside the GetFeatureIdCapabilitiesV1 factory. No other command built here is
        /// registered with it.
        /// </summary>
        private readonly ICacheableCommandRegistry _commandRegistry;
        /// <summary>
        /// Passed to eight commands: accessory streaming source types, BLE stream types, feature
        /// ids, local UI events, local UI object ids, remote control buttons, stream types and UI
        /// control object ids. The caller's set is stored as given rather than copied, and that
        /// same instance is what those factories pass on.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        /// <summary>
        /// Passed to every command not listed for the device set, including GetCapabilitiesV1. Like
        /// the device set, it is stored as the caller's instance and shared by all commands that
        /// receive it.
        /// </summary>
        private readonly ISet<int> _userInterfaceCapabilities;
        /// <summary>
        /// Shared logger passed to each command. The subsystem writes no log entries itself.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Backing fields, one per property, start null. They are written only through the
        /// ThreadSafe.LazyInit calls below, which receive them by reference, so reading a property
        /// is the only route by which a command gets created here.
        /// </summary>
        private IUiExecFeatureV1Command _execFeatureV1Command;
        private IUiExecFeatureV1aCommand _execFeatureV1aCommand;
        private IUiExecFeatureV2Command _execFeatureV2Command;
        private IUiExecIndicatorV1Command _execIndicatorV1Command;
        private IUiExecIndicatorV2Command _execIndicatorV2Command;
        private IUiForceInputV1Command _forceInputV1Command;
        private IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command _getAccessoryStreamingSourceTypeCapabilitiesV1Command;
        private IUiGetAccessoryStreamingVolumeStateV1Command _getAccessoryStreamingVolumeStateV1Command;
        private IUiGetAdaptiveTuningControlStateV1Command _getAdaptiveTuningControlStateV1Command;
        private IUiGetAdaptiveTuningControlStateV2Command _getAdaptiveTuningControlStateV2Command;
        private IUiGetAshaStreamingVolumeStateV1Command _getAshaStreamingVolumeStateV1Command;
        private IUiGetBalanceStateV1Command _getBalanceStateV1Command;
        private IUiGetBleStreamTypeCapabilitiesV1Command _getBleStreamTypeCapabilitiesV1Command;
        private IUiGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IUiGetControlFlagsV1Command _getControlFlagsV1Command;
        private IUiGetControlFlagsV1aCommand _getControlFlagsV1aCommand;
        private IUiGetControlStateV1Command _getControlStateV1Command;
        private IUiGetEqualizerBassControlStateV1Command _getEqualizerBassControlStateV1Command;
        private IUiGetEqualizerMiddleControlStateV1Command _getEqualizerMiddleControlStateV1Command;
        private IUiGetEqualizerTrebleControlStateV1Command _getEqualizerTrebleControlStateV1Command;
        private IUiGetFeatureIdCapabilitiesV1Command _getFeatureIdCapabilitiesV1Command;
        private IUiGetGassVolumeStateV1Command _getGassVolumeStateV1Command;
        private IUiGetIsoStreamingVolumeStateV1Command _getIsoStreamingVolumeStateV1Command;
        private IUiGetLeaStreamingVolumeStateV1Command _getLeaStreamingVolumeStateV1Command;
        private IUiGetLeAudioStreamingVolumeStateV1Command _getLeAudioStreamingVolumeStateV1Command;
        private IUiGetLocalUiEventCapabilitiesV1Command _getLocalUiEventCapabilitiesV1Command;
        private IUiGetLocalUiObjectIdCapabilitiesV1Command _getLocalUiObjectIdCapabilitiesV1Command;
        private IUiGetMemoryControlStateV1Command _getMemoryControlStateV1Command;
        private IUiGetMicrophoneVolumeStateV1Command _getMicrophoneVolumeStateV1Command;
        private IUiGetNoiseReductionControlStateV1Command _getNoiseReductionControlStateV1Command;
        private IUiGetPowerControlStateV1Command _getPowerControlStateV1Command;
        private IUiGetPvaControlStateV1Command _getPvaControlStateV1Command;
        private IUiGetRemoteControlButtonCapabilitiesV1Command _getRemoteControlButtonCapabilitiesV1Command;
        private IUiGetSelfCheckControlStateV1Command _getSelfCheckControlStateV1Command;
        private IUiGetStatusV1Command _getStatusV1Command;
        private IUiGetStreaming2ControlStateV1Command _getStreaming2ControlStateV1Command;
        private IUiGetStreamingControlStateV1Command _getStreamingControlStateV1Command;
        private IUiGetStreamingControlStateV1aCommand _getStreamingControlStateV1aCommand;
        private IUiGetStreamingControlStateV1bCommand _getStreamingControlStateV1bCommand;
        private IUiGetStreamingEqualizerBassControlStateV1Command _getStreamingEqualizerBassControlStateV1Command;
        private IUiGetStreamingEqualizerMiddleControlStateV1Command _getStreamingEqualizerMiddleControlStateV1Command;
        private IUiGetStreamingEqualizerTrebleControlStateV1Command _getStreamingEqualizerTrebleControlStateV1Command;
        private IUiGetStreamTypeCapabilitiesV1Command _getStreamTypeCapabilitiesV1Command;
        private IUiGetTinnitusVolumeStateV1Command _getTinnitusVolumeStateV1Command;
        private IUiGetUiControlObjectIdCapabilitiesV1Command _getUiControlObjectIdCapabilitiesV1Command;
        private IUiGetWindReductionControlStateV1Command _getWindReductionControlStateV1Command;
        private IUiNoOpV1Command _noOpV1Command;
        private IUiPostEventV1Command _postEventV1Command;
        private IUiSetControlFlagsV1Command _setControlFlagsV1Command;
        private IUiSetControlFlagsV1aCommand _setControlFlagsV1aCommand;
        private IUiSetControlFlagsV1bCommand _setControlFlagsV1bCommand;

        /// <summary>
        /// Only assigns its arguments. It performs no null checks, copies or command creation, so
        /// constructing the subsystem never touches the processor or registry. A problem with any
        /// argument can only appear once a property that uses it is read.
        /// </summary>
        public UserInterfaceSubsystem(
            System.Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ICacheableCommandRegistry commandRegistry,
            ISet<int> deviceCapabilities,
            ISet<int> userInterfaceCapabilities,
            ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _commandRegistry = commandRegistry;
            _deviceCapabilities = deviceCapabilities;
            _userInterfaceCapabilities = userInterfaceCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// Pattern shared by every property: the field goes in by ref so ThreadSafe.LazyInit can
        /// store the command that the lambda builds, and the getter returns what the helper
        /// returns. The lambda reads the instance fields, so it uses the values the constructor
        /// stored.
        /// </summary>
        public IUiExecFeatureV1Command ExecFeatureV1 => ThreadSafe.LazyInit(ref _execFeatureV1Command,
            () => new UiExecFeatureV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The V1, V1a and V2 feature commands are separate objects in separate fields, so reading
        /// one never creates another. All three receive the same processor, UI capability set and
        /// logger.
        /// </summary>
        public IUiExecFeatureV1aCommand ExecFeatureV1a => ThreadSafe.LazyInit(ref _execFeatureV1aCommand,
            () => new UiExecFeatureV1aCommand(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiExecFeatureV2Command ExecFeatureV2 => ThreadSafe.LazyInit(ref _execFeatureV2Command,
            () => new UiExecFeatureV2Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Indicator V1 and V2 are wired identically; only the command class that gets built
        /// differs.
        /// </summary>
        public IUiExecIndicatorV1Command ExecIndicatorV1 => ThreadSafe.LazyInit(ref _execIndicatorV1Command,
            () => new UiExecIndicatorV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiExecIndicatorV2Command ExecIndicatorV2 => ThreadSafe.LazyInit(ref _execIndicatorV2Command,
            () => new UiExecIndicatorV2Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Wired like the other UI commands, with the UI capability set and no protocol version.
        /// </summary>
        public IUiForceInputV1Command ForceInputV1 => ThreadSafe.LazyInit(ref _forceInputV1Command,
            () => new UiForceInputV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// First factory that passes the device capability set instead of the UI set. It gets no
        /// protocol version, unlike the accessory streaming volume command that follows.
        /// </summary>
        public IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command GetAccessoryStreamingSourceTypeCapabilitiesV1 => ThreadSafe.LazyInit(ref _getAccessoryStreamingSourceTypeCapabilitiesV1Command,
            () => new UiGetAccessoryStreamingSourceTypeCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// One of the five factories that pass _protocolVersion, always as the first constructor
        /// argument before the processor.
        /// </summary>
        public IUiGetAccessoryStreamingVolumeStateV1Command GetAccessoryStreamingVolumeStateV1 => ThreadSafe.LazyInit(ref _getAccessoryStreamingVolumeStateV1Command,
            () => new UiGetAccessoryStreamingVolumeStateV1Command(_protocolVersion, _commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The V1 adaptive tuning command takes the protocol version, but the V2 command below does
        /// not. Switching a caller between them changes which dependencies the command is given.
        /// </summary>
        public IUiGetAdaptiveTuningControlStateV1Command GetAdaptiveTuningControlStateV1 => ThreadSafe.LazyInit(ref _getAdaptiveTuningControlStateV1Command,
            () => new UiGetAdaptiveTuningControlStateV1Command(_protocolVersion, _commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetAdaptiveTuningControlStateV2Command GetAdaptiveTuningControlStateV2 => ThreadSafe.LazyInit(ref _getAdaptiveTuningControlStateV2Command,
            () => new UiGetAdaptiveTuningControlStateV2Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Like most volume-state commands, this one gets the UI capability set and no protocol
        /// version.
        /// </summary>
        public IUiGetAshaStreamingVolumeStateV1Command GetAshaStreamingVolumeStateV1 => ThreadSafe.LazyInit(ref _getAshaStreamingVolumeStateV1Command,
            () => new UiGetAshaStreamingVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetBalanceStateV1Command GetBalanceStateV1 => ThreadSafe.LazyInit(ref _getBalanceStateV1Command,
            () => new UiGetBalanceStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Capability query wired to the device capability set.
        /// </summary>
        public IUiGetBleStreamTypeCapabilitiesV1Command GetBleStreamTypeCapabilitiesV1 => ThreadSafe.LazyInit(ref _getBleStreamTypeCapabilitiesV1Command,
            () => new UiGetBleStreamTypeCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// Despite being a capabilities command, it receives the UI capability set, unlike the
        /// eight other capability queries, which all receive the device set.
        /// </summary>
        public IUiGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command,
            () => new UiGetCapabilitiesV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command,
            () => new UiGetControlFlagsV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetControlFlagsV1aCommand GetControlFlagsV1a => ThreadSafe.LazyInit(ref _getControlFlagsV1aCommand,
            () => new UiGetControlFlagsV1aCommand(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetControlStateV1Command GetControlStateV1 => ThreadSafe.LazyInit(ref _getControlStateV1Command,
            () => new UiGetControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetEqualizerBassControlStateV1Command GetEqualizerBassControlStateV1 => ThreadSafe.LazyInit(ref _getEqualizerBassControlStateV1Command,
            () => new UiGetEqualizerBassControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetEqualizerMiddleControlStateV1Command GetEqualizerMiddleControlStateV1 => ThreadSafe.LazyInit(ref _getEqualizerMiddleControlStateV1Command,
            () => new UiGetEqualizerMiddleControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetEqualizerTrebleControlStateV1Command GetEqualizerTrebleControlStateV1 => ThreadSafe.LazyInit(ref _getEqualizerTrebleControlStateV1Command,
            () => new UiGetEqualizerTrebleControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The only factory with a block body. It builds the command with the device capability
        /// set, registers it with _commandRegistry, then returns it, so registration is tied to
        /// creation through this property rather than to construction of the subsystem.
        /// </summary>
        public IUiGetFeatureIdCapabilitiesV1Command GetFeatureIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getFeatureIdCapabilitiesV1Command, () =>
        {
            var command = new UiGetFeatureIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);

            // Registering before returning means the registry already holds the command by the
            // time this getter hands it to a caller.
            _commandRegistry.RegisterCacheableCommand(command);

            return command;
        });

        /// <summary>
        /// Volume-state command wired with the UI capability set.
        /// </summary>
        public IUiGetGassVolumeStateV1Command GetGassVolumeStateV1 => ThreadSafe.LazyInit(ref _getGassVolumeStateV1Command,
            () => new UiGetGassVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetIsoStreamingVolumeStateV1Command GetIsoStreamingVolumeStateV1 => ThreadSafe.LazyInit(ref _getIsoStreamingVolumeStateV1Command,
            () => new UiGetIsoStreamingVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetLeaStreamingVolumeStateV1Command GetLeaStreamingVolumeStateV1 => ThreadSafe.LazyInit(ref _getLeaStreamingVolumeStateV1Command,
            () => new UiGetLeaStreamingVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetLeAudioStreamingVolumeStateV1Command GetLeAudioStreamingVolumeStateV1 => ThreadSafe.LazyInit(ref _getLeAudioStreamingVolumeStateV1Command,
            () => new UiGetLeAudioStreamingVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Device capability set, like the other capability queries apart from GetCapabilitiesV1.
        /// </summary>
        public IUiGetLocalUiEventCapabilitiesV1Command GetLocalUiEventCapabilitiesV1 => ThreadSafe.LazyInit(ref _getLocalUiEventCapabilitiesV1Command,
            () => new UiGetLocalUiEventCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// Device capability set.
        /// </summary>
        public IUiGetLocalUiObjectIdCapabilitiesV1Command GetLocalUiObjectIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getLocalUiObjectIdCapabilitiesV1Command,
            () => new UiGetLocalUiObjectIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        /// <summary>
        /// Control-state commands from here through wind reduction use the UI capability set; only
        /// the streaming control variants add the protocol version.
        /// </summary>
        public IUiGetMemoryControlStateV1Command GetMemoryControlStateV1 => ThreadSafe.LazyInit(ref _getMemoryControlStateV1Command,
            () => new UiGetMemoryControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetMicrophoneVolumeStateV1Command GetMicrophoneVolumeStateV1 => ThreadSafe.LazyInit(ref _getMicrophoneVolumeStateV1Command,
            () => new UiGetMicrophoneVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetNoiseReductionControlStateV1Command GetNoiseReductionControlStateV1 => ThreadSafe.LazyInit(ref _getNoiseReductionControlStateV1Command,
            () => new UiGetNoiseReductionControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetPowerControlStateV1Command GetPowerControlStateV1 => ThreadSafe.LazyInit(ref _getPowerControlStateV1Command,
            () => new UiGetPowerControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetPvaControlStateV1Command GetPvaControlStateV1 => ThreadSafe.LazyInit(ref _getPvaControlStateV1Command,
            () => new UiGetPvaControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Device capability set.
        /// </summary>
        public IUiGetRemoteControlButtonCapabilitiesV1Command GetRemoteControlButtonCapabilitiesV1 => ThreadSafe.LazyInit(ref _getRemoteControlButtonCapabilitiesV1Command,
            () => new UiGetRemoteControlButtonCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        public IUiGetSelfCheckControlStateV1Command GetSelfCheckControlStateV1 => ThreadSafe.LazyInit(ref _getSelfCheckControlStateV1Command,
            () => new UiGetSelfCheckControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Wired like the control-state commands, with the UI capability set and no protocol
        /// version.
        /// </summary>
        public IUiGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command,
            () => new UiGetStatusV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetStreaming2ControlStateV1Command GetStreaming2ControlStateV1 => ThreadSafe.LazyInit(ref _getStreaming2ControlStateV1Command,
            () => new UiGetStreaming2ControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The streaming control state V1, V1a and V1b commands all take the protocol version, and
        /// each is built and cached in its own field. Streaming2 above does not take it.
        /// </summary>
        public IUiGetStreamingControlStateV1Command GetStreamingControlStateV1 => ThreadSafe.LazyInit(ref _getStreamingControlStateV1Command,
            () => new UiGetStreamingControlStateV1Command(_protocolVersion, _commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetStreamingControlStateV1aCommand GetStreamingControlStateV1a => ThreadSafe.LazyInit(ref _getStreamingControlStateV1aCommand,
            () => new UiGetStreamingControlStateV1aCommand(_protocolVersion, _commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetStreamingControlStateV1bCommand GetStreamingControlStateV1b => ThreadSafe.LazyInit(ref _getStreamingControlStateV1bCommand,
            () => new UiGetStreamingControlStateV1bCommand(_protocolVersion, _commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The streaming equalizer bass, middle and treble commands mirror the plain equalizer
        /// commands, each with the UI capability set.
        /// </summary>
        public IUiGetStreamingEqualizerBassControlStateV1Command GetStreamingEqualizerBassControlStateV1 => ThreadSafe.LazyInit(ref _getStreamingEqualizerBassControlStateV1Command,
            () => new UiGetStreamingEqualizerBassControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetStreamingEqualizerMiddleControlStateV1Command GetStreamingEqualizerMiddleControlStateV1 => ThreadSafe.LazyInit(ref _getStreamingEqualizerMiddleControlStateV1Command,
            () => new UiGetStreamingEqualizerMiddleControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiGetStreamingEqualizerTrebleControlStateV1Command GetStreamingEqualizerTrebleControlStateV1 => ThreadSafe.LazyInit(ref _getStreamingEqualizerTrebleControlStateV1Command,
            () => new UiGetStreamingEqualizerTrebleControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Device capability set.
        /// </summary>
        public IUiGetStreamTypeCapabilitiesV1Command GetStreamTypeCapabilitiesV1 => ThreadSafe.LazyInit(ref _getStreamTypeCapabilitiesV1Command,
            () => new UiGetStreamTypeCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        public IUiGetTinnitusVolumeStateV1Command GetTinnitusVolumeStateV1 => ThreadSafe.LazyInit(ref _getTinnitusVolumeStateV1Command,
            () => new UiGetTinnitusVolumeStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Last of the capability queries wired to the device capability set.
        /// </summary>
        public IUiGetUiControlObjectIdCapabilitiesV1Command GetUiControlObjectIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getUiControlObjectIdCapabilitiesV1Command,
            () => new UiGetUiControlObjectIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));

        public IUiGetWindReductionControlStateV1Command GetWindReductionControlStateV1 => ThreadSafe.LazyInit(ref _getWindReductionControlStateV1Command,
            () => new UiGetWindReductionControlStateV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Wired like the get commands, with the UI capability set.
        /// </summary>
        public IUiNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command,
            () => new UiNoOpV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Wired with the UI capability set and no protocol version.
        /// </summary>
        public IUiPostEventV1Command PostEventV1 => ThreadSafe.LazyInit(ref _postEventV1Command,
            () => new UiPostEventV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// The set-control-flags variants V1, V1a and V1b each have their own field and object. The
        /// get side has only V1 and V1a.
        /// </summary>
        public IUiSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command,
            () => new UiSetControlFlagsV1Command(_commandProcessor, _userInterfaceCapabilities, _logger));

        public IUiSetControlFlagsV1aCommand SetControlFlagsV1a => ThreadSafe.LazyInit(ref _setControlFlagsV1aCommand,
            () => new UiSetControlFlagsV1aCommand(_commandProcessor, _userInterfaceCapabilities, _logger));

        /// <summary>
        /// Last property. A new command needs its own backing field and a property using the same
        /// LazyInit pattern, with a choice of device or UI capability set, whether to pass the
        /// protocol version, and whether to register it.
        /// </summary>
        public IUiSetControlFlagsV1bCommand SetControlFlagsV1b => ThreadSafe.LazyInit(ref _setControlFlagsV1bCommand,
            () => new UiSetControlFlagsV1bCommand(_commandProcessor, _userInterfaceCapabilities, _logger));
    }
}
