/*
 * Adjustment rule tying the fall detection toggle to the indicator speech language. With language
 * None, fall detection is set off and locked; any other language unlocks it without changing its
 * position. Common is one shared instance, created lazily on first use.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation
{
    public class EnableFallDetectionByIndicatorLanguageRule : IAdjustmentPositionDependencyRule<IndicatorSpeechLanguage, bool>
    {
        private static EnableFallDetectionByIndicatorLanguageRule _common;
        public static EnableFallDetectionByIndicatorLanguageRule Common => ThreadSafe.LazyInit(ref _common, () => new EnableFallDetectionByIndicatorLanguageRule());

        public void Apply(IReadOnlyAdjustment<IndicatorSpeechLanguage> changingAdjustment, PositionChangedEventArgs<IndicatorSpeechLanguage> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            var indicatorSpeechLanguageAdjustment = changingAdjustment;
            var fallDetectionEnabledAdjustment = affectedAdjustment;
            if (indicatorSpeechLanguageAdjustment.Position == IndicatorSpeechLanguage.None)
            {
                // During deserialization the stored position is kept and only the lock is applied;
                // otherwise the toggle is enabled, set to false, then disabled again.
                if (!positionChangeInfo.IsDeserializing)
                {
                    fallDetectionEnabledAdjustment.Enabled = true;
                    fallDetectionEnabledAdjustment.Position = false;
                }

                fallDetectionEnabledAdjustment.Enabled = false;
            }
            else
            {
                fallDetectionEnabledAdjustment.Enabled = true;
            }
        }
    }
}
