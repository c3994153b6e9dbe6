/*
 * Describes one preset's feedback cancellation: mode, sensitivity and mid-frequency management
 * adjustments, read-only motion adaptation and disabled flags, and an
 * UpdateFeedbackCancellationMode operation.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
    /// <summary>
    /// Definition of the parameters used in the Feedback Cancellation preset feature.
    /// </summary>
    public interface IFeedbackCancellationFeaturePreset : IFeaturePreset, IHasPresetIndex
    {
        IAdjustment<FeedbackCancellationMode> FeedbackCancellationMode { get; }

        IAdjustment<FeedbackCancellationSensitivity> FeedbackCancellationSensitivity { get; }

        IAdjustment<bool> MidFrequencyManagementEnabled { get; }

        bool MotionAdaptationEnabled { get; }

        bool HasMotionAdaptation { get; }

        /// <summary>
        /// Read-only status; no member of this interface sets it.
        /// </summary>
        bool PresetIsDisabled { get; }

        void UpdateFeedbackCancellationMode();
    }
}
