using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;

namespace ProFit.Framework.Utils
{
    /// <summary>
    /// Utility functions related to componentized, ng architecture.
    /// </summary>
    public static class NGExtensions
    {
        /// <summary>
        /// Converts the spectrum into a sorted list of frequencies and their corresponding spectrum values.
        /// </summary>
        /// <param name="spectrum">The spectrum to convert.</param>
        /// <returns>A sorted list of the spectrum frequencies and values.</returns>
        public static SortedList<int, double> ToSortedList(this AudiogramSpectrum spectrum)
        {
            if (spectrum == null)
            {
                // A null spectrum maps to null, not to an empty list, so callers must still check
                // the result.
                return null;
            }

            // SortedList.Add throws on a duplicate key, so a spectrum holding two points at the
            // same frequency makes this conversion fail rather than keep one of them.
            var sortedList = new SortedList<int, double>();
            foreach (var spectrumPoint in spectrum.Values)
            {
                sortedList.Add(spectrumPoint.Frequency, spectrumPoint.Value);
            }

            return sortedList;
        }

        /// <summary>
        /// Converts the spectrum into a sorted list of spectrum values using the spectrum keys.
        /// </summary>
        /// <typeparam name="T">The type of the spectrum entries.</typeparam>
        /// <param name="spectrum">The spectrum to convert.</param>
        /// <returns>A sorted list of the spectrum values using the spectrum keys.</returns>
        public static SortedList<int, T> ToSortedList<T>(this SpectrumBase<T> spectrum)
        {
            if (spectrum == null)
            {
                return null;
            }

            // Keys are kept in ascending order whatever order the spectrum enumerates them in; a
            // repeated key throws from Add.
            var sortedList = new SortedList<int, T>();
            foreach (var kvp in spectrum)
            {
                sortedList.Add(kvp.Key, kvp.Value);
            }

            return sortedList;
        }

        /// <summary>
        /// Adds estimated points to the audiogram.
        /// </summary>
        /// <param name="audiogram">The audiogram.</param>
        /// <param name="fittingFormula">The fitting formula that defines the estimated points.</param>
        /// <returns>A new audiogram with the missing points estimated.</returns>
        public static IAudiogram AddEstimatedPoints(this IAudiogram audiogram, FittingFormulaName fittingFormula)
        {
            // A null audiogram yields a new empty Audiogram here, and the threshold lookups below
            // read from that copy.
            var estimatedAudiogram = audiogram == null ? new Audiogram() : new Audiogram(audiogram);

            // Only one threshold set is estimated: bone conduction when the formula uses it alone,
            // otherwise air conduction. The other set is carried over from the copy unchanged.
            if (fittingFormula.UsesBoneConductionOnly)
            {
                estimatedAudiogram.BoneConductionThresholds = estimatedAudiogram.BoneConductionThresholds.WithMissingPointsEstimated(fittingFormula);
            }
            else
            {
                estimatedAudiogram.AirConductionThresholds = estimatedAudiogram.AirConductionThresholds.WithMissingPointsEstimated(fittingFormula);
            }

            return estimatedAudiogram;
        }

        /// <summary>
        /// Removes Estimated points from the audiogram.
        /// </summary>
        /// <param name="audiogram">The audiogram.</param>
        /// <returns>A new audiogram with any estimated points removed from the thresholds.</returns>
        public static IAudiogram RemoveEstimatedPoints(this IAudiogram audiogram)
        {
            if (audiogram == null)
            {
                return null;
            }

            // Null threshold sets stay null through the conditional access instead of being
            // replaced with empty ones.
            return new Audiogram(audiogram)
            {
                AirConductionThresholds = audiogram.AirConductionThresholds?.WithEstimatedPointsRemoved(),
                BoneConductionThresholds = audiogram.BoneConductionThresholds?.WithEstimatedPointsRemoved()
            };
        }

        /// <summary>
        /// Checks whether the audiogram is valid for fitting.
        /// </summary>
        /// <param name="audiogram">The audiogram.</param>
        /// <param name="fittingFormula">The fitting formula.</param>
        /// <returns>true if the audiogram is valid; otherwise, false.</returns>
        public static bool IsValid(this IAudiogram audiogram, FittingFormulaName fittingFormula)
        {
            if (audiogram == null)
            {
                return false;
            }

            // Validity depends only on the threshold set the formula uses; a missing set counts as
            // invalid because of the "?? false".
            return fittingFormula.UsesBoneConductionOnly
                       ? audiogram.BoneConductionThresholds?.IsValid(fittingFormula) ?? false
                       : audiogram.AirConductionThresholds?.IsValid(fittingFormula) ?? false;
        }

        /// <summary>
        /// Checks if the audiogram has estimated points.
        /// </summary>
        /// <param name="audiogram"><see cref="IAudiogram"/> to check.</param>
        /// <returns>True if there are estimated points on either the BC or AC results.</returns>
        public static bool HasEstimatedPoints(this IAudiogram audiogram)
        {
            // The "== true" turns a null at any step of the chain into false, so a null audiogram
            // or missing values list reports no estimated points.
            return audiogram?.AirConductionThresholds?.ValuesList?.Any(x => x.AudiogramPointType == AudiogramPointType.Estimated) == true
                   || audiogram?.BoneConductionThresholds?.ValuesList?.Any(x => x.AudiogramPointType == AudiogramPointType.Estimated) == true;
        }
    }
}
