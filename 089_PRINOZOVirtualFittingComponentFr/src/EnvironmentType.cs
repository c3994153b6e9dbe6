namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Kind of a listening environment; names without a registered type are Simple.
    /// </summary>
    public enum EnvironmentType
    {
        Simple,
        Disabled,
        Telephone,
        TelephoneOffsets,
        ReceiveStreamingOffsets
    }
}
