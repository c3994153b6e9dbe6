/*
 * Dependency rule that makes a frequency adjustment available only while the indicator style is a
 * pure tone. One shared instance is exposed through Common and created lazily.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class EnableFrequencyAdjustmentByStyleRule : IAdjustmentPositionDependencyRule<IndicatorStyle, int>
    {
        private static EnableFrequencyAdjustmentByStyleRule _common;
        public static EnableFrequencyAdjustmentByStyleRule Common => 
            ThreadSafe.LazyInit(ref _common, () => new EnableFrequencyAdjustmentByStyleRule());

        public void Apply
        (
            IReadOnlyAdjustment<IndicatorStyle> changingAdjustment,
            PositionChangedEventArgs<IndicatorStyle> positionChangeInfo,
            IAdjustment<int> affectedAdjustment
        )
        {
            // Only the new style is read; the changing adjustment and old position are ignored.
            // Switching from a pure tone to any other style disables frequency, and switching back
            // re-enables it.
            affectedAdjustment.Enabled = positionChangeInfo.NewPosition.IsPureTone;
        }
    }
}
