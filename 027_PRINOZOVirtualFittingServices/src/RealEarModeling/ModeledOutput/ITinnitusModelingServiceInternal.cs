using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// The tinnitus modeling service as the other virtual fitting services use it: band levels converted from 2cc
    /// to real ear as a whole.
    /// </summary>
    public interface ITinnitusModelingServiceInternal : ITinnitusModelingService
    {
        IReadOnlyList<double> GetAcousticLevelsInRealEarMode(IReadOnlyList<double> acousticLevelsIn2cc, int presetIndex);
    }
}
