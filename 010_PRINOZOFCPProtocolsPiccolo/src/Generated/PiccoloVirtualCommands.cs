/*
 * Groups helper commands built on the programming subsystems of the supplied services. Three of
 * them are created lazily on first access and reused afterwards, while SetMicrophoneMuteAsync
 * mutes directly through a feature on newer peers and otherwise emulates mute by setting the
 * microphone volume to zero and restoring a remembered level. That remembered level is the only
 * mutable state, shared across calls on the same instance.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;

    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
    using PRINOZO.FCP.Protocols.Piccolo.GeneratedProtocolExtendedImplementations.VirtualCommands.Commands;

    public class PiccoloVirtualCommands : IPiccoloVirtualCommands
    {
        /// <summary>
        /// Compared with Version's ordering, where a missing component counts as -1, so a
        /// three-part 0.4.1 is lower than this four-part value.
        /// </summary>
        private readonly Version MinSupportedProtocolVersion = new(0, 4, 1, 0);
        #region Fields
        private readonly Version _protocolVersion;
        private readonly IUserInterfaceSubsystem _uiSubSystem;
        private readonly IDeviceFirmwareUpdateSubsystem _dfuSubSystem;
        private readonly ILpiSubService _lpiSubService;

        private readonly Lazy<IRefreshMemoryVirtualCommand> _refreshMemoryVirtualCommand;
        private readonly Lazy<IDfuPackageAgentStatusReaderEventDecoder> _dfuAgentStatusReaderAndEventDecoder;
        private readonly Lazy<IMutedStatusToggle> _mutedStatusToggle;

        /// <summary>
        /// Null until this instance mutes through the volume path; afterwards it keeps the level
        /// seen before muting and is not cleared on unmute.
        /// </summary>
        private int? _previousVolumeLevel = null;
        #endregion // Fields

        #region Constructors
        public PiccoloVirtualCommands(IPiccoloProtocolServices services, IPiccoloCommandProcessor commandProcessor)
        {
            // Subsystems are read once here; the lazy factories below use these captured values or
            // the services object.
            _protocolVersion = services.ProtocolVersion;
            _uiSubSystem = services.Programming.Device.UserInterface;
            _dfuSubSystem = services.Programming.Device.DeviceFirmwareUpdate;
            _lpiSubService = services.Programming.Lpi;

            // Nothing is constructed until the matching property is first read; later reads return
            // the same instance.
            _refreshMemoryVirtualCommand = new Lazy<IRefreshMemoryVirtualCommand>(
                () => new RefreshMemoryVirtualCommand(_uiSubSystem.ExecFeatureV2, commandProcessor));

            _mutedStatusToggle = new Lazy<IMutedStatusToggle>(() => new MutedStatusToggleVirtualCommand(
                services.Programming.Device.Audio.GetControlFlagsV1,
                services.Programming.Device.Audio.SetControlFlagsV1,
                services.Programming.Device.UserInterface.GetMicrophoneVolumeStateV1));

            _dfuAgentStatusReaderAndEventDecoder = new Lazy<IDfuPackageAgentStatusReaderEventDecoder>(
                () => new DfuPackageAgentStatusReaderEventDecoder(
                    _dfuSubSystem.GetStatusV1,
                    _dfuSubSystem.GetStatusV1a,
                    _dfuSubSystem.GetPackageInfoV1,
                    _dfuSubSystem.GetPackageInfoV1a),
                true);
        }

        public IRefreshMemoryVirtualCommand RefreshMemory => _refreshMemoryVirtualCommand.Value;

        public IMutedStatusToggle Mute => _mutedStatusToggle.Value;

        /// <inheritdoc />
        public IDfuPackageAgentStatusReaderEventDecoder DfuAgentStatusReaderAndEventDecoder => _dfuAgentStatusReaderAndEventDecoder.Value;

        private bool SupportsSetMicMuteFeatureId =>  _protocolVersion >= MinSupportedProtocolVersion;

        public async Task SetMicrophoneMuteAsync(bool isMuting)
        {
            if (SupportsSetMicMuteFeatureId)
            {
                const UiExecFeatureV2Flags FlagsWithoutE2e = UiExecFeatureV2Flags.InhibitIndicator | UiExecFeatureV2Flags.InhibitE2e;

                // Newer peers take the mute state directly as feature value 1 or 0, sent with
                // InhibitIndicator and InhibitE2e set.
                await _uiSubSystem.ExecFeatureV2.ExecFeatureAsync(
                    FlagsWithoutE2e,
                    FeatureIds.SetMicMute,
                    isMuting ? (byte)1 : (byte)0).ConfigureAwait(false);
            }
            else
            {
                const UiExecFeatureV2Flags FlagsWithoutE2e = UiExecFeatureV2Flags.InhibitIndicator | UiExecFeatureV2Flags.InhibitE2e;

                // Older peers: mute is emulated through the microphone volume, starting from the
                // current control state.
                var controlState = await this._uiSubSystem.GetControlStateV1.GetControlStateAsync(UiControlObjectIds.MicrophoneVolume).ConfigureAwait(false);
                var microphoneVolume = new VolumeControlState(UserInterfaceControl.MicrophoneVolume, controlState);

                // Returning here also keeps a repeated mute from replacing the saved level with
                // the level of the already muted state.
                if (microphoneVolume.IsMuted == isMuting)
                {
                    return; // mic is already in desired state, do nothing.
                }

                // Runs while the call arguments are evaluated, so the saved level is stored before
                // the command is sent and stays stored if sending fails.
                byte getValueToSet()
                {
                    if (isMuting)
                    {
                        _previousVolumeLevel = microphoneVolume.Level;
                        return 0;
                    }

                    // Unmute restores the saved level, or DefaultLevel if none was saved: muting
                    // at level 5 sends 0 and stores 5, and a later unmute sends 5.
                    return (byte)(_previousVolumeLevel ?? microphoneVolume.DefaultLevel);
                }

                await this._uiSubSystem.ExecFeatureV2.ExecFeatureAsync(
                    FlagsWithoutE2e,
                    FeatureIds.SetVolumeNoIndicator,
                    getValueToSet()).ConfigureAwait(false);
            }
        }
        #endregion Constructors
    }
}
