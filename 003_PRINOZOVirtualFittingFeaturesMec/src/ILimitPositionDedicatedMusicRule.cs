using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Limits a gain of a dedicated music preset to the positions that keep the music response on target.
    /// </summary>
    public interface ILimitPositionDedicatedMusicRule : IAdjustmentPositionDependencyRule<int, int>
    {
        /// <summary>
        /// Raised when the position the unconstrained gain had is no longer allowed.
        /// </summary>
        event EventHandler<EventArgs> UnconstrainedAdjustmentOriginalPositionDisabled;
    }
}
