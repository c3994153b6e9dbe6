using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface for the TargetMatch BestFit sub process.
    /// </summary>
    public interface ITargetMatchBestFitSubService : IVirtualFittingSubService, IVirtualFittingService
    {
        /// <summary>
        /// Applies the TargetMatch portion of Best Fit to a single preset.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="target">The target to match.</param>
        /// <param name="targetMatchContext">The context for the purpose of this target match operation.</param>
        /// <param name="binauralSyncKey">Indicates the current binaural sequence, if any.</param>
        void ApplyBestFit(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null);

        /// <summary>
        /// Applies the TargetMatch portion of Best Fit to the streaming configuration.
        /// </summary>
        /// <param name="target">The target to match.</param>
        /// <param name="targetMatchContext">The context for the purpose of this target match operation.</param>
        /// <param name="binauralSyncKey">Indicates the current binaural sequence, if any.</param>
        void ApplyStreamingTargetMatch(ITarget target, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null);
    }
}
