namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// A notification the device sends on its own, decoded from an event's payload.
    /// </summary>
    public interface IPiccoloNotification
    {
    }
}
