/*
 * Extension methods connect binaural calculators to single-side callers: one copies the current
 * left and right values into a new pair, the other sends a value to one side's setter.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using static System.FormattableString;

namespace ProFit.Framework.Components
{

    public static class BinauralExtensions
    {
        public static IPair<T> AsPair<T>(this IReadOnlyBinauralValueCalculator<T> binauralCalcualtor)
        {
            return new Pair<T>(binauralCalcualtor.LeftValue, binauralCalcualtor.RightValue);
        }

        public static void UpdateValue<T>(this IBinauralValueCalculator<T> binauralCalcualtor, FittingSide side, T value)
        {
            // A side that fails IsSingleSide throws before either setter runs, so neither value
            // changes.
            if (!side.IsSingleSide())
            {
                throw new InvalidOperationException(Invariant($"{nameof(side)} must be a single side."));
            }

            if (side == FittingSide.Left)
            {
                binauralCalcualtor.LeftValue = value;
            }
            else
            {
                // Any single side other than Left goes here.
                binauralCalcualtor.RightValue = value;
            }
        }
    }
}
