using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Tells which frequency groups hold measurements good enough for a custom stimulus.
    /// </summary>
    public interface ITinnitusCustomStimulusValidation
    {
        IEnumerable<int> GetFrequencyGroupsWithAcceptableCustomMeasurements(ITinnitusCustomStimulusSubFeature customStimulusSubFeature,
            IList<IReadOnlyList<int>> bandIndexesPerGroup = null);
    }
}
