/*
 * Copies the main volume-control indicator's level, frequency and enabled positions onto the
 * contextual volume-control indicator. Both indicators must be non-null. A missing adjustment on
 * either side skips just that adjustment. Positions are written even when the target adjustment is
 * disabled.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public static class ContextualVolumeControlIndicatorMirrorRule
    {
        public static void Apply(IIndicator mainVcIndicator, IIndicator contextualVcIndicator)
        {
            mainVcIndicator.ThrowIfNull(nameof(mainVcIndicator));
            contextualVcIndicator.ThrowIfNull(nameof(contextualVcIndicator));

            MirrorAdjustment(fromAdjustment: mainVcIndicator.Level, toAdjustment: contextualVcIndicator.Level);
            MirrorAdjustment(fromAdjustment: mainVcIndicator.Frequency, toAdjustment: contextualVcIndicator.Frequency);

            MirrorAdjustment(fromAdjustment: mainVcIndicator.Enabled, toAdjustment: contextualVcIndicator.Enabled);
        }

        /// <summary>
        /// Generic over the value type, so one helper serves the int, bool and other adjustments.
        /// </summary>
        static private void MirrorAdjustment<T>(IAdjustment<T> fromAdjustment, IAdjustment<T> toAdjustment)
        {
            if (fromAdjustment == null || toAdjustment == null)
                return;

            toAdjustment.SetPositionEvenIfDisabled(fromAdjustment.Position);
        }
    }
}
