/*
 * Selects the frequency groups of a custom tinnitus stimulus whose masking measurements are
 * usable. Groups with any band flagged as untestable for masking are dropped first. For each
 * remaining group, the average masking-minus-detection gap must stay under a fixed ceiling and
 * within a margin of the smallest gap. Band groups come from the constructor unless the caller
 * passes its own.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    public class TinnitusCustomStimulusValidation : ITinnitusCustomStimulusValidation
    {
        /// <summary>
        /// Ceiling on a group's average MML-minus-MDL gap; a group above 20 is never returned.
        /// </summary>
        private const int MaximumAcceptableMDLAndMMLDifference = 20;
        /// <summary>
        /// Margin above the smallest group gap. For example, a smallest gap of 4 gives a cutoff of
        /// 10, so a group at 12 is rejected even though it is under 20.
        /// </summary>
        private const int SmoothingFactorAcrossGroups = 6;

        /// <summary>
        /// One list of band indexes per group; a group's position in this list is the value
        /// returned to callers.
        /// </summary>
        private readonly IList<IReadOnlyList<int>> _tinnitusFineTuningSubGroupIndexes;

        public TinnitusCustomStimulusValidation(
            IReadOnlyList<ITinnitusFineTuningSubGroupChannel> tinnitusFineTuningSubGroupChannels)
        {
            _tinnitusFineTuningSubGroupIndexes =
                tinnitusFineTuningSubGroupChannels.SelectToList(a => a.TinnitusProductChannelIndexes);
        }

        public IEnumerable<int> GetFrequencyGroupsWithAcceptableCustomMeasurements(
            ITinnitusCustomStimulusSubFeature customStimulusSubFeature,
            IList<IReadOnlyList<int>> bandIndexesPerGroup = null)
        {
            // Groups passed by the caller take precedence; when the argument is null, the
            // constructor's groups are used.
            bandIndexesPerGroup = bandIndexesPerGroup ?? _tinnitusFineTuningSubGroupIndexes;
            if (bandIndexesPerGroup == null)
            {
                throw new InvalidOperationException("No band groups were provided.");
            }

            IEnumerable<int> groupIndexesWithValidMeasurements = GetGroupIndexesWithValidMeasurements(customStimulusSubFeature,
                bandIndexesPerGroup);
            // This early return is needed because Min on an empty dictionary would throw.
            if (!groupIndexesWithValidMeasurements.Any())
            {
                return Enumerable.Empty<int>().ToList();
            }

            IReadOnlyList<int> minimumDetectionLevels = customStimulusSubFeature.MinimumDetectionLevels;
            IReadOnlyList<int> minimumMaskingLevels = customStimulusSubFeature.MinimumMaskingLevels;
            Dictionary<int, double> differenceBandIndexPerGroup = new Dictionary<int, double>();
            foreach (int groupIndex in groupIndexesWithValidMeasurements)
            {
                IReadOnlyList<int> bandIndexes = bandIndexesPerGroup[groupIndex];
                double averageMinimumDetectionLevel = bandIndexes.Select(index => minimumDetectionLevels[index]).Average();
                double averageMinimumMaskingLevel = bandIndexes.Select(index => minimumMaskingLevels[index]).Average();
                // Negative gaps are clamped to 0. For example, MDL 30 and 34 average 32, MML 40
                // and 44 average 42, giving a gap of 10.
                differenceBandIndexPerGroup[groupIndex] = averageMinimumMaskingLevel < averageMinimumDetectionLevel ? 0 : averageMinimumMaskingLevel - averageMinimumDetectionLevel;
            }

            double minimumDifference = differenceBandIndexPerGroup.Values.Min();
            double maximumOffsetFromMinimumDifference = minimumDifference + SmoothingFactorAcrossGroups;

            // The result is evaluated lazily over the dictionary, returning group indexes in the
            // order they were added.
            return
                differenceBandIndexPerGroup.Where(
                        difference => difference.Value <= MaximumAcceptableMDLAndMMLDifference &&
                                      difference.Value <= maximumOffsetFromMinimumDifference).Select(x => x.Key);
        }

        private IEnumerable<int> GetGroupIndexesWithValidMeasurements(
            ITinnitusCustomStimulusSubFeature customStimulusSubFeature,
            IList<IReadOnlyList<int>> bandIndexesPerGroup)
        {
            // A group is kept only when none of its bands is flagged in
            // CouldNotTestMinimumMaskingLevels.
            int groupIndexCount = bandIndexesPerGroup.Count();
            List<int> groupIndexes = new List<int>(groupIndexCount);
            for (int groupIndex = 0; groupIndex < groupIndexCount; groupIndex++)
            {
                if (!bandIndexesPerGroup[groupIndex]
                    .Select(a => customStimulusSubFeature.CouldNotTestMinimumMaskingLevels[a]).Any(a => a))
                {
                    groupIndexes.Add(groupIndex);
                }
            }
            return groupIndexes;
        }
    }
}
