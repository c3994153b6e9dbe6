/*
 * Copies the positions of the memory-change indicator's style, frequency, level, phrase and
 * pre-cue settings from one indicators preset onto the same indicator in another. The constructor
 * reads the source once. UpdateDestination then writes the stored values to a destination preset
 * and can be called for any number of destinations. If either preset has no memory-change
 * indicator, nothing is read or written.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    internal class IndicatorMovementData
    {
        /// <summary>
        /// Each field stays null when the source has no memory-change indicator or that setting is
        /// null, and UpdateDestination skips every null field.
        /// </summary>
        private readonly int? _frequency;
        private readonly IndicatorStyle _indicatorStyle;
        private readonly int? _level;
        private readonly IndicatorPhrase _phrase;
        private readonly bool? _preCueEnabled;

        public IndicatorMovementData(IIndicatorsFeaturePreset sourceIndicatorsFeaturePreset)
        {
            var sourceIndicator = GetMemoryChangeIndicator(sourceIndicatorsFeaturePreset);

            if (sourceIndicator == null)
                return;

            _indicatorStyle = sourceIndicator.IndicatorStyle?.Position;
            _frequency = sourceIndicator.Frequency?.Position;
            _level = sourceIndicator.Level?.Position;
            _phrase = sourceIndicator.IndicatorPhrase?.Position;
            _preCueEnabled = sourceIndicator.PreCueEnabled?.Position;
        }

        public void UpdateDestination(IIndicatorsFeaturePreset indicatorsFeaturePreset)
        {
            var destinationIndicator = GetMemoryChangeIndicator(indicatorsFeaturePreset);

            if (destinationIndicator == null)
                return;

            if (_indicatorStyle != null)
                destinationIndicator.IndicatorStyle?.TrySetPosition(_indicatorStyle);

            // Frequency is the only value written through SetPositionEvenIfDisabled rather than
            // TrySetPosition.
            if (_frequency != null)
                destinationIndicator.Frequency?.SetPositionEvenIfDisabled(_frequency.Value);

            if (_level != null)
                destinationIndicator.Level?.TrySetPosition(_level.Value);

            // A numeric phrase is not copied as it is. The destination's first enabled numeric
            // position is used instead, and if there is none the phrase is left unchanged.
            var phraseToImport = (_phrase?.IsNumeric == true)
                ? destinationIndicator.IndicatorPhrase?.PositionMap.GetEnabledPositions().FirstOrDefault(x => x.IsNumeric)
                : _phrase;

            if (phraseToImport != null)
                destinationIndicator.IndicatorPhrase?.TrySetPosition(phraseToImport);

            if (_preCueEnabled != null)
                destinationIndicator.PreCueEnabled?.TrySetPosition(_preCueEnabled.Value);
        }

        /// <summary>
        /// Returns null for a null preset, a null indicator map or a missing MemoryChange entry.
        /// </summary>
        private static IIndicator GetMemoryChangeIndicator(IIndicatorsFeaturePreset indicatorsFeaturePreset)
        {
            var indicators = indicatorsFeaturePreset?.Indicators;

            if (indicators == null || !indicators.ContainsKey(IndicatorEvent.MemoryChange))
                return null;

            return indicators[IndicatorEvent.MemoryChange];
        }
    }
}
