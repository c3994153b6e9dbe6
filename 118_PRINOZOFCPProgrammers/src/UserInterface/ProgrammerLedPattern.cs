/*
 * Lists connection states and solid, flashing and blinking colour patterns in one enum. Off comes
 * first, so it has the value zero and is the default of the type.
 */
namespace PRINOZO.FCP.Programmers.UserInterface
{
    /// <summary>
    /// The light patterns a programmer's LEDs can show.
    /// </summary>
    public enum ProgrammerLedPattern
    {
        Off,
        ControlConnected,
        Connected,
        Communicating,
        Error,
        OnSolidAmber,
        OnSolidUniversal,
        OnSolidGreen,
        OnSolidRed,
        FlashingAmber,
        FlashingUniversal,
        FlashingGreen,
        FlashingRed,
        FlashingYellow,
        FlashingToneSearch,
        FlashingBatteryWarning,
        GreenInGreenOut,
        RedInRedOut,
        SearchingForAids,
        SolidBlinking,
        Alternating,
        SlowBlinking,
        FastBlinking
    }
}
