/*
 * Maps each SweepSpeed to the time one tone plays and the pause between tones in a sequence: Slow
 * 1000 ms, Medium 600 ms, Fast 300 ms; any other value throws ArgumentOutOfRangeException.
 */
using System;

namespace ProFit.Framework.Communications.Audiometer
{
    public static class SweepSpeedExtensions
    {
        public static TimeSpan ToTimeSpan(this SweepSpeed sweepSpeed)
        {
            switch (sweepSpeed)
            {
                case SweepSpeed.Slow:
                    return TimeSpan.FromMilliseconds(1000);
                case SweepSpeed.Medium:
                    return TimeSpan.FromMilliseconds(600);
                case SweepSpeed.Fast:
                    return TimeSpan.FromMilliseconds(300);
                default:
                    throw new ArgumentOutOfRangeException(nameof(sweepSpeed), $"Value {sweepSpeed} is not supported.");
            }
        }
    }
}
