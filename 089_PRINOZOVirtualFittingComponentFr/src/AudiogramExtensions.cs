/*
 * Checks whether an audiogram has enough air-conduction points for a fitting formula, and extracts
 * uncomfortable levels usable for DSL v5. IsValidForFittingFormula gathers the frequencies that
 * carry thresholds, by default leaving out estimated points. HasRequiredPoints then picks the rule
 * by formula: Dslio5Rule needs any two of nine listed frequencies, and every other formula needs
 * all of 500, 1000, 2000 and 4000 Hz.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static partial class AudiogramExtensions
    {
        public static Spectrum GetUncomfortableLevelsForDslv5(this IAudiogram audiogram)
        {
            // The null-conditional call yields null when there are no uncomfortable levels. The
            // check below returns null both for that case and for a set left with fewer than two
            // points once no-response points are dropped.
            Spectrum uncomfortableLevelsForDslv5 = audiogram.UncomfortableLevel?.ToSpectrumExcludingNoResponsePoints();

            if (uncomfortableLevelsForDslv5 == null || uncomfortableLevelsForDslv5.Count < 2)
            {
                return null;
            }

            return uncomfortableLevelsForDslv5;
        }

        public static bool IsValidForFittingFormula(this IAudiogram audiogram, FittingFormulaName fittingFormula, bool ignoreEstimatedPoints = false)
        {
            AudiogramSpectrum airConductionThresholds = audiogram.AirConductionThresholds;

            IReadOnlyList<int> frequenciesThatHavePoints;

            // By default only measured points count, so a threshold marked Estimated does not make
            // its frequency available. Passing true counts every frequency, estimated or not.
            if (!ignoreEstimatedPoints)
            {
                // Only the frequencies (keys) of the kept thresholds are needed for the check.
                frequenciesThatHavePoints = airConductionThresholds
                    .Where(p => p.Value.AudiogramPointType != AudiogramPointType.Estimated)
                    .ToDictionary(p => p.Key, p => p.Value)
                    .Keys
                    .AsReadOnlyList();
            }
            else
            {
                frequenciesThatHavePoints = airConductionThresholds.Frequencies.AsReadOnlyList();
            }

            return HasRequiredPoints(frequenciesThatHavePoints, fittingFormula);
        }

        private static bool HasRequiredPoints(IReadOnlyList<int> frequenciesThatHavePoints, FittingFormulaName fittingFormulaName)
        {
            frequenciesThatHavePoints.ThrowIfNull(nameof(frequenciesThatHavePoints));

            // Example: points at 250 and 750 Hz pass for Dslio5Rule, but fail for every other
            // formula.
            if (fittingFormulaName == FittingFormulaName.Dslio5Rule)
            {
                return HasAtLeastTwoPointsFrom250To6KHz(frequenciesThatHavePoints);
            }

            return HasPointsAtRequiredFrequencies(frequenciesThatHavePoints);
        }

        /// <summary>
        /// The formulas other than DSL need a point at each of 500, 1000, 2000 and 4000 Hz.
        /// </summary>
        private static bool HasPointsAtRequiredFrequencies(IReadOnlyList<int> frequenciesThatHavePoints)
        {
            return new[] { 500, 1000, 2000, 4000 }.All(frequenciesThatHavePoints.Contains);
        }

        private static bool HasAtLeastTwoPointsFrom250To6KHz(IReadOnlyList<int> frequenciesThatHavePoints)
        {
            // Fewer than two frequencies can never give two matches, so the scan is skipped.
            if (frequenciesThatHavePoints.Count < 2)
            {
                return false;
            }

            var requiredFrequenciesForDslv5 = new[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

            int numPointsFoundInFrequenciesForDslv5 = 0;

            // Frequencies outside this list do not count: points at 250 and 8000 Hz give one match
            // and return false.
            foreach (int frequency in requiredFrequenciesForDslv5)
            {
                if (frequenciesThatHavePoints.Contains(frequency))
                {
                    numPointsFoundInFrequenciesForDslv5++;
                }

                if (numPointsFoundInFrequenciesForDslv5 >= 2) // A count of 2 means we can return now
                {
                    return true;
                }
            }

            return false;
        }
    }
}
