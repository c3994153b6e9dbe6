using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit
{
    /// <summary>
    /// Provides an interface to the Zenrovio Best Fit processing framework.
    /// </summary>
    public interface IBestFitServiceInternal
    {
        /// <summary>
        /// Applies the Best Fit preset as well as environments applicable to a
        /// single new preset. 
        /// </summary>
        /// <param name="presetIndex">The preset instance to modify.</param>
        /// <param name="target">The target to use when applying Best Fit parameters.</param>
        /// <param name="targetMatchContext">The context for the purpose of this BestFit operation.</param>
        /// <param name="skipMemoryOffset">Inidicates whether the caller wishes to skip the applicable memory offset</param>
        /// <param name="preferences">Inidicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        void ApplyBestFitAndEnvironmentSingle(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, bool skipMemoryOffset, BestFitPreferences preferences = null, Guid? binauralSyncKey = null);
    }
}
