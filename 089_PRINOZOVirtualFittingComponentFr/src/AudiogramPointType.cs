namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Kind of an audiogram threshold.
    /// </summary>
    public enum AudiogramPointType
    {
        Normal,
        Masked,
        NoResponse,
        MaskedNoResponse,
        Estimated,
        AssumedNoResponse,
        NoResponsePlaceholder,
        NotApplicable
    }
}
