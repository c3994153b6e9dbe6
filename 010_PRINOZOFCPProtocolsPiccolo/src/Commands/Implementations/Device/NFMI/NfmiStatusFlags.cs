/*
 * Defines six single-bit status flags in a byte. No member is zero, so default(NfmiStatusFlags)
 * prints as "0".
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI
{
    [Flags]
    public enum NfmiStatusFlags : byte
    {
        IsNfmiSubsystemReady = 0x01,
        IsInPacketDetectMode = 0x02,
        HasCreatedOrJoinedNetwork = 0x04,
        IsAudioStreamTestModeStarted = 0x08,
        IsRadioInBootloaderMode = 0x10,
        IsRadioHeldInReset = 0x20
    }
}
