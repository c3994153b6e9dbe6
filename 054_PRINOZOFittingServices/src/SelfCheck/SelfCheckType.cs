using System;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// The argument of the Piccolo self-check feature (its caller, <c>SelfCheckServicePiccolo</c>, runs it in full or
    /// combines the two resets).
    /// </summary>
    [Flags]
    public enum SelfCheckType
    {
        Full = 1,
        ResetDiagResults = 2,
        ResetTimeDateStamp = 4
    }
}
