using System;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Is thrown when user attempts to disable an indicator that cannot be disabled.
    /// </summary>
    public class IndicatorAlwaysEnabledException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="indicatorName">Name of Indicator.</param>
        public IndicatorAlwaysEnabledException(string indicatorName) : 
               base(FormattableString.Invariant($"The {indicatorName} Indicator's force enabled state cannot be changed."))
        {

        }
    }
}
