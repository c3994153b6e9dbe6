/*
 * Two stream-type enums with identical names and values from 0x0 to 0x8, so casting a value from
 * one to the other keeps its member name.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum BleStreamTypeDefaultSet : int
    {
        Lea = 0x0,
        LeaVoice = 0x1,
        LeaBidir = 0x2,
        Asb = 0x3,
        Asha = 0x4,
        AshaVoice = 0x5,
        Gass = 0x6,
        MicUpstream = 0x7,
        Iso = 0x8,
    }

    public enum BleStreamTypes : int
    {
        Lea = 0x0,
        LeaVoice = 0x1,
        LeaBidir = 0x2,
        Asb = 0x3,
        Asha = 0x4,
        AshaVoice = 0x5,
        Gass = 0x6,
        MicUpstream = 0x7,
        Iso = 0x8,
    }
}
