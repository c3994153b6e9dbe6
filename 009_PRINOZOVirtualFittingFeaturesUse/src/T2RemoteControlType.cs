namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// The kind of telephone-tone (T2) remote control a hearing aid supports, read from the capability of its feature
    /// data by name.
    /// </summary>
    public enum T2RemoteControlType
    {
        None,
        Invalid,
        Basic,
        Full,
        TouchTone,
        DualToneMultifrequency,
        HighFrequencyToneDetectorRemote,
        HFTD,
        TTLInput,
        Tinnitus,
        TinnitusUnavailableMicsOff,
        MicsOff,
        TwoButtonEntry,
        ThreeButtonEntry,
        TwoByTwoPressardPress,
        SharedAtBothEars,
        IndividualAtOneEar,
    }
}
