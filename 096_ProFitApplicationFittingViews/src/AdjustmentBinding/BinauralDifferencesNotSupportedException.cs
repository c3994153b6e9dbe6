/*
 * Signals rejected binaural differences; handlers catching ArgumentOutOfRangeException also catch
 * it.
 */
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class BinauralDifferencesNotSupportedException : ArgumentOutOfRangeException
    {
        public BinauralDifferencesNotSupportedException(string description)
            : base(description)
        { }
    }
}
