using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// Per-preset state that reports whether omnidirectional gain is at its stability-limited
    /// maximum.
    /// </summary>
    public interface IMaximumGainDetectionServicePreset : IHasPresetIndex
    {
        /// <summary>
        /// If IsSetToMaximumOmnidirectionalGain, then gain getting modeled output
        /// applications should be aware that the gain is set to a maximum based upon the 
        /// underlying stability limits.
        /// </summary>
        bool IsSetToMaximumOmnidirectionalGain { get; }

        /// <summary>
        /// IsSetToMaximumGainChanged event signaled when maximum gain detected
        /// </summary>
        event EventHandler<SetToMaximumGainEventArgs> IsSetToMaximumGainChanged;
    }
}
