namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Masks of the first status byte of a modality record: three flags in bits 0 to 2, the request id
    /// in bits 3 to 7.
    /// </summary>
    public enum ModalityStatus1LastAvailableRecord
    {
        LastAvailableRecord = 0b0000_0001,
        RecordToFollow = 0b0000_0010,
        Interrupted = 0b0000_0100,
        RequestId = 0b1111_1000,
    }
}
