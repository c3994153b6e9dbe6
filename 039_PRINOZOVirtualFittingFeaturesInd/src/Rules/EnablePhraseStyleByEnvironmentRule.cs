/*
 * When the environment changes, swaps which tone style an indicator may use. Telephone-related
 * environments enable WarbleTone and disable Tone, and other environments do the reverse. A switch
 * to the Disabled environment leaves the style untouched. Outside deserialization, or when the
 * stored style is the one being turned off, the position moves to Speech if Speech is enabled,
 * otherwise to the newly enabled tone style.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class EnablePhraseStyleByEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, IndicatorStyle>
    {
        private static EnablePhraseStyleByEnvironmentRule _common;
        public static EnablePhraseStyleByEnvironmentRule Common => 
            ThreadSafe.LazyInit(ref _common, () => new EnablePhraseStyleByEnvironmentRule());

        public void Apply
        (
            IReadOnlyAdjustment<EnvironmentName> changingAdjustment,
            PositionChangedEventArgs<EnvironmentName> positionChangeInfo,
            IAdjustment<IndicatorStyle> affectedAdjustment
        )
        {
            if (positionChangeInfo.NewPosition == EnvironmentName.Disabled)
                return;
            
            var newEnvTelephoneRelated = positionChangeInfo.NewPosition.IsTelephoneRelatedEnvironment;
            
            var onStyle = newEnvTelephoneRelated ? IndicatorStyle.WarbleTone : IndicatorStyle.Tone;
            var offStyle = newEnvTelephoneRelated ? IndicatorStyle.Tone : IndicatorStyle.WarbleTone;

            var oldEnvTelephoneRelated = positionChangeInfo.OldPosition.IsTelephoneRelatedEnvironment;

            // preserveWarble holds when moving between two telephone-related environments while
            // the current style is enabled; the current position is then kept rather than reset.
            var preserveWarble = oldEnvTelephoneRelated && newEnvTelephoneRelated && affectedAdjustment.PositionMap[affectedAdjustment.Position].Enabled;

            // The on style is enabled before the position may be set to it, and the off style is
            // disabled only after the position has been moved off it.
            affectedAdjustment.PositionMap[onStyle].Enabled = true;
            
            // During deserialization a loaded position is kept unless it is the style now being
            // turned off. For example, a loaded Tone in a telephone environment becomes Speech or
            // WarbleTone.
            if (!positionChangeInfo.IsDeserializing 
                || affectedAdjustment.Position == offStyle)
            {
                if (!preserveWarble)
                {
                    if (affectedAdjustment.PositionMap[IndicatorStyle.Speech].Enabled)
                    {
                        affectedAdjustment.Position = IndicatorStyle.Speech;
                    }
                    else
                    {
                        affectedAdjustment.Position = onStyle;
                    }
                }
            }
            
            affectedAdjustment.PositionMap[offStyle].Enabled = false;
        }
    }
}
