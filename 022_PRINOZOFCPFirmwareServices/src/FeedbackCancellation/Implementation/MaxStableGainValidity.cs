namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Whether every frequency point of a maximum stable gain calculation succeeded.
    /// </summary>
    public enum MaxStableGainValidity
    {
        Invalid,
        Valid
    }
}
