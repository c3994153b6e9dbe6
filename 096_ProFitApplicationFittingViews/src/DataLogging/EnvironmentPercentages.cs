using System;
using System.Collections.Generic;
using PRINOZO.Fitting.Services.DataLog;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Represents a set of percentages where the percentages for each different Environment Type are stored.
    /// </summary>
    public class EnvironmentPercentages
    {
        /// <summary>
        /// Contains a mapping between the environmental type and the percentage.
        /// </summary>
        private readonly Dictionary<DataLoggingEnvironmentType, int> _percentages = new Dictionary<DataLoggingEnvironmentType, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentPercentages"/> class.
        /// </summary>
        /// <param name="dataLogServicePreset">DataLogServicePreset which contains percentages per environment.</param>
        /// <param name="mapEnvironmentTypeToIsIncludedIn100PercentSummation">
        /// Maps a DataLoggingEnvironmentType to a boolean value indicating whether the percentage should be included in the 100% summation.
        /// This cam come into picture for example on PDF which adds up the Quite and Noise OmniZone.
        /// </param>
        public EnvironmentPercentages(IDataLogServicePreset dataLogServicePreset, IDictionary<DataLoggingEnvironmentType, bool> mapEnvironmentTypeToIsIncludedIn100PercentSummation)
        {
            if (dataLogServicePreset == null)
            {
                return;
            }

            int sum = 0;
            foreach (KeyValuePair<DataLoggingEnvironmentType, bool> pair in mapEnvironmentTypeToIsIncludedIn100PercentSummation)
            {
                DataLoggingEnvironmentType environmentType = pair.Key;
                if (!dataLogServicePreset.UsagePercentagePerEnvironmentType.ContainsKey(environmentType))
                {
                    // skip if environment type does not exist in dictionary
                    continue;
                }
                double usagePercentage = dataLogServicePreset.UsagePercentagePerEnvironmentType[environmentType];
                // A fraction such as 0.255 becomes 26, since midpoints round away from zero.
                _percentages.Add(environmentType, Convert.ToInt32(Math.Round((usagePercentage * 100), MidpointRounding.AwayFromZero)));

                // Entries not counted in the summation are still stored and returned, but they do
                // not add to the 100% total.
                if (pair.Value)
                {
                    sum += _percentages[environmentType];
                }
            }


            // A sum of zero means no usage, so it is left as is; any other sum other than 100 is
            // treated as rounding drift.
            if (sum != 100 && sum != 0)
            {
                CorrectPercentageRounding(_percentages, mapEnvironmentTypeToIsIncludedIn100PercentSummation);
            }
        }

        /// <summary>
        /// Gets the percentage for the specified DataLoggingEnvironmentType.
        /// </summary>
        /// <param name="environmentType">Environment Type to get the percentage for.</param>
        /// <returns>Returns the percentage for the given Environment Type.</returns>
        public int? GetPercentage(DataLoggingEnvironmentType environmentType)
        {
            if (!_percentages.ContainsKey(environmentType))
            {
                return null;
            }

            return _percentages[environmentType];
        }

        /// <summary>
        /// Same largest-entry correction as DataLogHelper, but only over the entries flagged for
        /// the 100% total. Every stored key must be present in the map, or the indexer throws.
        /// </summary>
        private static void CorrectPercentageRounding(IDictionary<DataLoggingEnvironmentType, int> percentages, IDictionary<DataLoggingEnvironmentType, bool> mapEnvironmentTypeToIsIncludedIn100PercentSummation)
        {
            DataLoggingEnvironmentType? indexOfMaxPercentage = null;
            int numPercentageSum = 0;
            int maxPercentageValue = 0;

            foreach (var percentage in percentages)
            {
                if (mapEnvironmentTypeToIsIncludedIn100PercentSummation[percentage.Key])
                {
                    if (percentage.Value > maxPercentageValue)
                    {
                        maxPercentageValue = percentage.Value;
                        indexOfMaxPercentage = percentage.Key;
                    }

                    numPercentageSum += percentage.Value;
                }
            }

            if (indexOfMaxPercentage != null)
            {
                // If all flagged entries are zero, no key is chosen and nothing is corrected.
                percentages[indexOfMaxPercentage.Value] += 100 - numPercentageSum;
            }
        }
    }
}
