using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// The frequencies at which the target match compares response and target (root mean square), per product channel and in all.
    /// </summary>
    public interface ITargetMatchFrequencyProvider
    {
        IReadOnlyList<int> RmsFrequenciesWithinProductChannel(int channelIndex);

        IReadOnlyList<int> AllRmsFrequencies { get; }
    }
}
