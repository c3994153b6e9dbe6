namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Identifies the receiver attached to a hearing aid: by the two resistor readings of a
    /// resistive id, or from the data block of a digital receiver.
    /// </summary>
    public interface IReceiverInfoProvider
    {
        ReceiverInfo GetReceiverInfo(int a2dCount1, int a2dCount2, ResistiveIDCatalog catalog);

        ReceiverInfo GetReceiverInfo(byte[] digitalReceiverData);
    }
}
