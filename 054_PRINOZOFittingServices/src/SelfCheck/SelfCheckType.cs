using System;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// The argument of the Piccolo self-check feature (written from its caller, <c>SelfCheckServicePiccolo</c>, which runs
    /// it in full or combines the two resets; no file gives the numbers: the next free bits, in the caller's order).
    /// </summary>
    [Flags]
    public enum SelfCheckType
    {
        Full = 1,
        ResetDiagResults = 2,
        ResetTimeDateStamp = 4
    }
}
