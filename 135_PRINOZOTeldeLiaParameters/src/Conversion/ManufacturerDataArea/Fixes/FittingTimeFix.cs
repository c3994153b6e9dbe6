using System;

namespace PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea.Fixes
{
    /// <summary>
    /// The fitting time that the manufacturer data area of the SSI platforms holds when no fitting time is stored
    /// (its caller, the receiver change in 054: the epoch of MDA_FittingTime's translator,
    /// <c>SecondsSinceTranslator.UtcSinceUnixEpoch</c>).
    /// </summary>
    public static class FittingTimeFix
    {
        public static DateTimeOffset UtcSinceUnixEpoch { get; } = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
    }
}
