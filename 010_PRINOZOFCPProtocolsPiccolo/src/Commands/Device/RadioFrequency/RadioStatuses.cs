/*
 * Byte flags for radio state. A value of 0x03 means both states are set.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [Flags]
    public enum RadioStatuses: byte
    {
        None = 0,
        RadioSubServiceReady = 0x01,
        RecoveryFirmwareImageActive = 0x02
    }
}
