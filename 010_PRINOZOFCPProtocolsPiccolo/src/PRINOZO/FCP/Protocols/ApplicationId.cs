namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Firmware application ids of the Piccolo formats that this protocol layer supports. Piccolo ids
    /// start at 148 (see <see cref="Protocol.IsPiccoloProtocolApplicationId"/>); wired and wireless are
    /// taken as the first two of that range.
    /// </summary>
    public enum ApplicationId
    {
        PiccoloWired = 148,
        PiccoloWireless = 149
    }
}
