/*
 * Sets an indicator's style and frequency from its event, with the first matching branch winning.
 * Tinnitus gives Tone at the enabled frequency closest to 1500. Balance or volume control gives
 * the first enabled pure-tone style at the frequency closest to 1000. Memory change gives Tone at
 * 1000 if that style is enabled, otherwise WarbleTone. Any other event gets WarbleTone only when
 * the style map has several entries including it; otherwise the indicator is left unchanged.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Linq;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.IndicatorFrequency.Implementation
{
    public class FourSegmentIndicatorFrequencyInitializationService : IIndicatorFrequencyInitializationService
    {
        public void InitializeFrequency(IndicatorEvent indicatorEvent, IIndicator indicator)
        {
            if (indicatorEvent.IsTinnitusIndicator)
            {
                indicator.IndicatorStyle.Position = IndicatorStyle.Tone;
                // The requested frequency is snapped to the closest enabled position, so a map
                // without 1500 gets its nearest enabled value.
                indicator.Frequency.SetClosestEnabledPosition(1500);
            }
            else if (indicatorEvent.IsBalanceIndicator || indicatorEvent.IsVolumeControlIndicator)
            {
                // Walks the style map in its ordered sequence and takes the first enabled
                // pure-tone key; First throws InvalidOperationException if there is none.
                var pureToneStyle = indicator
                    .IndicatorStyle
                    .PositionMap
                    .ToOrderedEnumerable()
                    .Where(x => x.Key.IsPureTone && x.Value.Enabled)
                    .Select(x => x.Key)
                    .First();

                indicator.IndicatorStyle.Position = pureToneStyle;
                indicator.Frequency.SetClosestEnabledPosition(1000);
            }
            else if (indicatorEvent == IndicatorEvent.MemoryChange)
            {
                // Tone is used only when its map item is found and enabled. The WarbleTone
                // fallback leaves the frequency unchanged.
                indicator.IndicatorStyle.PositionMap.TryGetPositionItem(IndicatorStyle.Tone, out var toneStylePositionItem);
                if (toneStylePositionItem != null && toneStylePositionItem.Enabled)
                {
                    indicator.IndicatorStyle.Position = IndicatorStyle.Tone;
                    indicator.Frequency.SetClosestEnabledPosition(1000);
                }
                else
                {
                    indicator.IndicatorStyle.Position = IndicatorStyle.WarbleTone;
                }
            }
            else if (indicator.IndicatorStyle.PositionMap.Count > 1 && indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.WarbleTone))
            {
                indicator.IndicatorStyle.Position = IndicatorStyle.WarbleTone;
            }
        }
    }
}
