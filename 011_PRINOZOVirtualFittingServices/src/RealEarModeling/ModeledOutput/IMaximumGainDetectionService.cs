using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// The virtual fitting service that tells, per preset, whether the gain is set to its stability-limited maximum.
    /// </summary>
    public interface IMaximumGainDetectionService : IVirtualFittingService, IHasPresets<IMaximumGainDetectionServicePreset>
    {
    }
}
