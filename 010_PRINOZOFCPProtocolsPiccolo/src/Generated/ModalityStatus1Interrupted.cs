namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Masks of the second status byte of a modality record: two flags in bits 0 and 1, the boot count
    /// in bits 2 to 6.
    /// </summary>
    public enum ModalityStatus1Interrupted
    {
        FirstFrameAfterPowerup = 0b0000_0001,
        DataVolatile = 0b0000_0010,
        BootCount = 0b0111_1100,
    }
}
