namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Enums
{
    /// <summary>
    /// What to do with the LEDs selected by LEDSide.
    /// </summary>
    public enum LEDAction
    {
        NoOp,
        TurnOn,
        TurnOff,
        Flicker,
        AlwaysOn = TurnOn,
        BlinkFast = Flicker,
        BlinkSlow
    }

    /// <summary>
    /// Bit flags: bit 0 is the right side and bit 1 the left, so Both = 0x01 | 0x02 = 0x03.
    /// </summary>
    public enum LEDSide
    {
        Left = 0x02,  // BIT 1
        Right = 0x01, // BIT 0
        Both = 0x03,  // BIT 0 AND 1
        None = 0x00,  // NO LED
        Blue = Right, // the LED of bit 0
        Amber = Left  // the LED of bit 1
    }
}
