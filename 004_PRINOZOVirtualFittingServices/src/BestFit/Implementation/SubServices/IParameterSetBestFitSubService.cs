using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface for a BestFit sub process that applies a set of parameters to a preset.
    /// </summary>
    public interface IParameterSetBestFitSubService : IVirtualFittingSubService, IVirtualFittingService
    {
        /// <summary>
        /// Applies the Best Fit parameter set to a single preset.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="target">The target to use for processing.</param>
        void ApplyBestFit(int presetIndex, ITarget target);
    }
}
