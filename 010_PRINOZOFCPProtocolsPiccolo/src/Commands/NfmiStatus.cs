/*
 * Holds six read-only flags describing the NFMI subsystem: readiness, packet detect mode, network
 * created or joined, audio stream test mode, bootloader mode and radio held in reset. The
 * constructor takes them in the same order as the properties it fills.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class NfmiStatus
    {
        public NfmiStatus(bool isNfmiSubsystemReady, bool isInPacketDetectMode, bool hasCreatedOrJoinedNetwork, bool isAudioStreamTestModeStarted, bool isRadioInBootloaderMode, bool isRadioHeldInReset)
        {
            IsNfmiSubsystemReady = isNfmiSubsystemReady;
            IsInPacketDetectMode = isInPacketDetectMode;
            HasCreatedOrJoinedNetwork = hasCreatedOrJoinedNetwork;
            IsAudioStreamTestModeStarted = isAudioStreamTestModeStarted;
            IsRadioInBootloaderMode = isRadioInBootloaderMode;
            IsRadioHeldInReset = isRadioHeldInReset;
        }

        public bool IsNfmiSubsystemReady { get; }
        public bool IsInPacketDetectMode { get; }
        public bool HasCreatedOrJoinedNetwork { get; }
        public bool IsAudioStreamTestModeStarted { get; }
        public bool IsRadioInBootloaderMode { get; }
        public bool IsRadioHeldInReset { get; }
    }
}
