using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Services.TargetMatch
{
    /// <summary>
    /// A state value used to indicate how TargetMatch service was invoked. This
    /// knowledge is necessary to properly interact with other services.
    /// </summary>
    public enum TargetMatchPurpose
    {
        /// <summary>
        /// TargetMatch sub-processes will use standard logic.
        /// </summary>
        TargetMatchOnly = 0,

        /// <summary>
        /// TargetMatch sub-processes are being invoked via the BestFit service;
        /// overriding behavior may be present.
        /// </summary>
        TargetMatchDuringBestFit = 1,

        /// <summary>
        /// TargetMatch sub-processes are being invoked via the Swap service;
        /// overriding behavior may be present.
        /// </summary>
        TargetMatchDuringSwapFit = 2,

        /// <summary>
        /// TargetMatch sub-processes are being invoked via the Preset Copy/Movement service.
        /// This may be used as a signal to not reset certain pieces of data that the user
        /// is actually requesting to preserve, e.g., experience level.
        /// </summary>
        TargetMatchWithoutExperienceLevelReset = 3,

        // 065: a plain target match
        Default = TargetMatchOnly,
    }

    /// <summary>
    /// Exposes an interface to a Service responsible for calculating
    /// TargetMatch processing without committing results
    /// </summary>
    public interface ITargetMatchService : IVirtualFittingService
    {
        /// <summary>
        /// Match the response of the provided presetIndex against the given target. The target
        /// data is processed so that it will reflect the user's Experience Level. The actual
        /// target spectra embedded in the target may not be final. If a perfect match is found
        /// the default values are used.
        /// </summary>
        /// <param name="presetIndex">The preset index to match against the target.</param>
        /// <param name="target">The target to match.</param>
        /// <param name="targetMatchPurpose">A value indicating whether TargetMatch is being invoked alone or as part of another process.</param>
        /// <param name="targetMatchContext">The context for the purpose of this target match operation. This is used to determine which sub-processes
        /// to enable or disable if necessary.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        /// <remarks>
        /// To avoid issues with administering the TargetMatchService in inappropriate contexts, it is no longer allowed to call this method on non-enforced
        /// streams.
        /// </remarks>
        void MatchResponseToTarget(int presetIndex, ITarget target, TargetMatchPurpose targetMatchPurpose, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null);

        /// <summary>
        /// Match the response of the provided modelInputSource against the given target. The target
        /// data is processed so that it will reflect the user's Experience Level. The actual
        /// target spectra embedded in the target may not be final. If a perfect match is found
        /// the default values are used.
        /// </summary>
        /// <param name="modelInputSource">The model input source to match against the target.</param>
        /// <param name="target">The target to match.</param>
        /// <param name="targetMatchPurpose">A value indicating whether TargetMatch is being invoked alone or as part of another process.</param>
        /// <param name="targetMatchContext">The context for the purpose of this target match operation. This is used to determine which sub-processes
        /// to enable or disable if necessary.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        /// <remarks>
        /// Calling this method allows preset-based TargetMatch behavior to occur on non-enforced target nuances
        /// such as a stream that supports bilaries but not environments, and is important for FIG upgrade operations.
        /// </remarks>
        void MatchResponseToTarget(MecoModelInputSource modelInputSource, ITarget target, TargetMatchPurpose targetMatchPurpose, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null);

        /// <summary>
        /// Gets or sets a value indicating whether to allow the animation for the Experience Level bar
        /// Note: This is only helpful for debugging current export test in order to watch the change
        /// in experience levels. By default this value is undefined and should be left that way unless
        /// otherwise necessary. Overriding it is very likely to break application stability.
        /// </summary>
        bool AnimateTargetMatchForDebugging { get; set; }

        /// <summary>
        /// Occurs when a reserve gain change is encountered.
        /// </summary>
        event EventHandler<ChangingReserveGainEventArgs> ChangingReserveGainEvent;
    }

    /// <summary>
    /// Provides an interface to an object fulfilling the requirements of performing
    /// tinnitus-specific target match actions.
    /// </summary>
    public interface ITinnitusTargetMatchService : IVirtualFittingService
    {
        /// <summary>
        /// Matches the frequency bands for Tinnitus to frequencies based on the
        /// user's audiogram.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to use as reference.</param>
        void MatchTinnitusBandsUsingAudiogram(int presetIndex);

        /// <summary>
        /// Indicates whether the Tinnitus Target Match operation can be performed for the
        /// given preset instance.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to use as reference.</param>
        /// <returns></returns>
        bool CanExecuteTinnitusTargetMatch(int presetIndex);
    }
}
