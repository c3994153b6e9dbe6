using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.Tinnitus
{
    /// <summary>
    /// Sets the tinnitus stimulus band levels directly in the aid's RAM while the tinnitus wizard runs.
    /// </summary>
    public interface ITinnitusRamUpdateService : IFittingService
    {
        Task SetTinnitusStimulusLevelsAsync(IDictionary<int, int> bandsAndLevels);

        Task MuteTinnitusStimulusBandsAsync(IEnumerable<int> indices);

        Task SetTinnitusStimulusToMinimumMaskingLevelsAsync(IEnumerable<int> indices);

        Task SetTinnitusStimulusToMinimumDetectionLevelsAsync(IEnumerable<int> indices);
    }
}
