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

        // 042: the order form's plain (unmasked, answered) point, whose code it leaves in lower case
        Air = Normal,

        // 105: the audiogram views' point filters (all and no-residual thresholds are the normal points, bound residuals the masked ones, unresponsive the no-response ones)
        All = Normal,
        NoResiduals = Normal,
        BoundResiduals = Masked,
        Unresponsive = NoResponse,
    }
}
