using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.TouchToneOnDemand
{
    /// <summary>
    /// Definition of touch tone on demand: control of the hearing aid by the tones of a telephone keypad, locked by
    /// a code.
    /// </summary>
    public interface ITouchToneOnDemandFeature : IFeature
    {
        IAdjustment<bool> IsTouchToneOnDemandEnabled { get; }

        /// <summary>
        /// True when any touch tone control is enabled; null when the feature data has no such map.
        /// </summary>
        IReadOnlyAdjustment<bool> IsAnyTouchToneEnabled { get; }

        int TouchToneLockCode { get; set; }
    }
}
