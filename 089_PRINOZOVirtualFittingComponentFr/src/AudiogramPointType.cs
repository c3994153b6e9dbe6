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
        NotApplicable,

        // 065: the fitting logic's spellings (a point entered by hand is a normal threshold; an unmeasured one is not applicable)
        UserEntered = Normal,
        NoResponseMasked = MaskedNoResponse,
        Unmeasured = NotApplicable,

    }
}
