/*
 * Defines obsolete 16-bit audio control bits that combine by OR, for example ForceIndicatorLevel |
 * InhibitAudioOutput = 0x0201.
 */
using System;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    /// <summary>
    /// The Force bits sit in the low byte and the Inhibit bits in the high byte. The values
    /// 0x0004-0x0080 and 0x2000-0x8000 have no name.
    /// </summary>
    [Flags]
    [Obsolete("Use PRINOZO.FCP.Protocols.Piccolo.Generated.AudSetControlFlagsV1ControlFlags with myPiccoloProtocol.Services.Programming.Device.Audio set or get audo flags commands instead.")]
    public enum AudioControlFlags : ushort
    {
        None                             = 0x0000,
        ForceIndicatorLevel              = 0x0001,
        ForceDirectionalityCheck         = 0x0002,
        InhibitAudioProcessing           = 0x0100,
        InhibitAudioOutput               = 0x0200,
        InhibitDtmfOperation             = 0x0400,
        InhibitNoiseControl              = 0x0800,
        InhibitEarToEarSignalProcessing  = 0x1000
    }
}
