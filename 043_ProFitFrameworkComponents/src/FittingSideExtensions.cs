using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace ProFit.Framework.Components
{
    public static class SideConversions
    {
        public static Side ToSide(this FittingSide fittingSide)
        {
            // Binaural has no single-side equivalent and throws here; use ForceMonaural when a
            // single side is needed.
            switch (fittingSide)
            {
                case FittingSide.Right:
                    return Side.Right;
                case FittingSide.Left:
                    return Side.Left;
                case FittingSide.None:
                case FittingSide.Undefined:
                    return Side.None;
                default:
                    // expect that calls to this shall throw an exception
                    // when the assumption that parameter "side" is always well-defined is violated
                    // all execution paths shall terminate here in error states
                    throw new ArgumentOutOfRangeException(
                        nameof(fittingSide),
                        FormattableString.Invariant($"A {nameof(FittingSide)} value of {fittingSide} cannot be converted to a {nameof(Side)}"));
            }
        }

        public static FittingSide ToFittingSide(this Side side)
        {
            switch (side)
            {
                case Side.Right:
                    return FittingSide.Right;
                case Side.Left:
                    return FittingSide.Left;
                // None maps to Undefined rather than None, so a round trip from FittingSide.None
                // through Side comes back as Undefined.
                case Side.None:
                    return FittingSide.Undefined;
                default:
                    // expect that calls to this shall throw an exception
                    // when the assumption that parameter "side" is always well-defined is violated
                    // all execution paths shall terminate here in error states
                    throw new ArgumentOutOfRangeException(
                        nameof(Side),
                        FormattableString.Invariant($"A {nameof(Side)} value of {side} is unexpected and cannot be converted."));
            }
        }
        /// <summary>
        /// Binaural collapses to the fallback, Right by default; all other values go through
        /// ToSide, so None and Undefined give Side.None.
        /// </summary>
        public static Side ForceMonaural(this FittingSide fittingSide, Side fallbackMonauralSide = Side.Right)
        {
            if (fittingSide == FittingSide.Binaural)
            {
                return fallbackMonauralSide;
            }

            return fittingSide.ToSide();
        }
    }

    /// <summary>
    /// Extension methods for FittingSide
    /// </summary>
    /// <exception cref="T:System.Exception">
    /// Thrown when an error condition is encounted.  These include
    /// such things as adding or removing a side to Undefined, add
    /// or removing side to itself, removing a side when both left
    /// and right are present.
    /// </exception>
    public static class FittingSideExtensions
    {
        #region Public Methods and Operators

        public static bool IsSideIncluded(this FittingSide thisSide, FittingSide compareSide)
        {
            return new SideHelper(thisSide).IsSideIncluded(compareSide);
        }

        public static bool IsSideIncluded(this FittingSide thisSide, Side compareSide)
        {
            // compareSide is converted first, so Side.None becomes Undefined before the inclusion
            // check.
            return new SideHelper(thisSide).IsSideIncluded(compareSide.ToFittingSide());
        }
        /// <summary>Returns if the fitting side is right, left or none.</summary>
        /// <param name="thisSide">The fitting side.</param>
        /// <returns>True if the fitting side is left or right, false otherwise.</returns>
        public static bool IsSingleSide(this FittingSide thisSide)
        {
            return new SideHelper(thisSide).IsSingleSide;
        }

        /// <summary>Add a fitting side to the fitting side.</summary>
        /// <param name="thisSide">The fitting side.</param>
        /// <param name="newSide">The fitting side to add.</param>
        /// <returns>
        /// The new fitting side after the addition.
        /// </returns>
        public static FittingSide AddSide(this FittingSide thisSide, FittingSide newSide)
        {
            SideHelper helper = new SideHelper(thisSide);
            helper.Add(newSide);
            return helper.Side;
        }

        /// <summary>Remove a fitting side from the fitting side.</summary>
        /// <param name="thisSide">The fitting side.</param>
        /// <param name="newSide">The fitting side to remove.</param>
        /// <returns>
        /// The new fitting side after the removal.
        /// </returns>
        public static FittingSide RemoveSide(this FittingSide thisSide, FittingSide newSide)
        {
            SideHelper helper = new SideHelper(thisSide);
            helper.Remove(newSide);
            return helper.Side;
        }

        public static FittingSide AddSide(this FittingSide thisSide, Side newSide)
        {
            SideHelper helper = new SideHelper(thisSide);
            helper.Add(newSide);
            return helper.Side;
        }

        public static FittingSide RemoveSide(this FittingSide thisSide, Side newSide)
        {
            SideHelper helper = new SideHelper(thisSide);
            helper.Remove(newSide);
            return helper.Side;
        }

        /// <summary>Returns a nl fitting side representing the sides in common. </summary>
        /// <param name="thisSide">The side.</param>
        /// <param name="otherSide">The fitting side to compare against.</param>
        /// <returns>
        /// A new <see cref="FittingSide" />
        /// </returns>
        public static FittingSide Intersect(this FittingSide thisSide, FittingSide otherSide)
        {
            SideHelper helper = new SideHelper(thisSide);
            return helper.GetIntersection(otherSide);
        }

        /// <summary>
        /// Returns a boolean indicating if there are any sides common beteen both fitting sides
        /// </summary>
        /// <param name="thisSide">One fitting side.</param>
        /// <param name="otherSide">The other fitting side.</param>
        /// <returns>
        /// true if there is a common side, false if there is no overlap.
        /// </returns>
        public static bool HasOverlap(this FittingSide thisSide, FittingSide otherSide)
        {
            // Only None counts as no overlap; any other intersection result, Undefined included,
            // counts as an overlap.
            return !(thisSide.Intersect(otherSide) == FittingSide.None);
        }

        /// <summary>
        /// Returns an enumerator of FittingSides for both Left and Right if the fitting side is Binaural
        /// it the available sides if the side is monaural, and nothing is the side is None or Undefined.
        /// </summary>
        /// <param name="thisSide">The fitting side.</param>
        /// <returns>An enumerator of FittingSides</returns>
        public static IEnumerable<FittingSide> GetSingleSideIterator(this FittingSide thisside)
        {
            return new SideHelper(thisside).SingleSideIterator;
        }

        public static IEnumerable<Side> GetSingleDormerex2SideIterator(this FittingSide thisside)
        {
            return new SideHelper(thisside).SingleDormerex2SideIterator;
        }

        /// <summary>
        /// Returns the opposite side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public static FittingSide GetOppositeSide(this FittingSide side)
        {
            // Unlike OtherSide, this throws for Binaural, None and Undefined.
            if (side != FittingSide.Right && side != FittingSide.Left)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "GetOppositeSide is an invalid call for side {0}", side));
            }

            return side == FittingSide.Right ? FittingSide.Left : FittingSide.Right;
        }

        public static FittingSide OtherSide(this FittingSide thisSide)
        {
            // Unlike GetOppositeSide, every side that is not single maps to None instead of
            // throwing.
            return thisSide switch
            {
                FittingSide.Left => FittingSide.Right,
                FittingSide.Right => FittingSide.Left,
                _ => FittingSide.None,
            };
        }

        /// <summary>
        /// Returns the inverse of the side in a binaural context.
        /// </summary>
        /// <param name="thisSide">The fitting side.</param>
        /// <returns>
        /// The inverse of the fitting side, taking into account Binaural inversion.
        /// </returns>
        public static FittingSide Inverse(this FittingSide thisSide)
        {
            // Inverts within the two-ear set, so None and Binaural swap; only Undefined has no
            // inverse.
            return thisSide switch
            {
                FittingSide.None => FittingSide.Binaural,
                FittingSide.Right => FittingSide.Left,
                FittingSide.Left => FittingSide.Right,
                FittingSide.Binaural => FittingSide.None,
                _ => throw new ArgumentOutOfRangeException(nameof(thisSide), "Undefined side has no inverse"),
            };
        }

        public static void DoForApplicableDORMEREX2Sides(this FittingSide thisside, Action<Side> doForSide)
        {
            // The action runs synchronously once per included ear, so None or Undefined runs it
            // zero times.
            foreach(Side side in thisside.GetSingleDormerex2SideIterator())
            {
                doForSide(side);
            }
        }

        public static void DoForApplicableSides(this FittingSide thisside, Action<FittingSide> doForSide)
        {
            foreach (FittingSide side in thisside.GetSingleSideIterator())
            {
                doForSide(side);
            }
        }

        public static async Task DoForApplicableSidesAsync(this FittingSide thisside, Func<Side, Task> doForSide)
        {
            // The per-side tasks are started together and awaited as one; if any fails, the
            // awaited task faults after all have finished.
            await Task.WhenAll(thisside.GetSingleDormerex2SideIterator().Select((side) => doForSide(side))).ConfigureAwait(false);
        }

        public static async Task<IReadOnlyPair<T>> DoForApplicableSidesAsync<T>(this FittingSide thisSide, Func<Side, Task<T>> doForSide)
        {
            // The result pair holds a value for each included side only; sides that were not
            // included are left for the pair to handle.
            return await Pair.CreateWithSides(thisSide, doForSide)
                             .WhenBoth()
                             .ConfigureAwait(false);
        }

        /// <summary>
        /// Allows you to wait for both tasks in the pair to complete.
        /// </summary>
        /// <typeparam name="T">The data type In the pair.</typeparam>
        /// <param name="taskPair">The pair of tasks.</param>
        /// <returns>The pair containing task results.</returns>
        public static async Task<IReadOnlyPair<T>> WhenBoth<T>(
            this IReadOnlyPair<Task<T>> taskPair)
        {
            // By the time Result is read every task has completed, so Result does not block; a
            // faulted task throws from WhenAll first.
            await Task.WhenAll(taskPair).ConfigureAwait(false);
            return taskPair.Convert(t => t.Result);
        }

        /// <summary>
        /// Stops at the first included side that matches; a side with no included ears always
        /// returns false.
        /// </summary>
        public static bool DoesIncludedSideExist(this FittingSide thisside, Predicate<FittingSide> predicate)
        {
            foreach (FittingSide side in thisside.GetSingleSideIterator())
            {
                if (predicate(side))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
#endregion
