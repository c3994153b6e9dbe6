/*
 * Limits an indicator's level adjustment to a valid range by enabling only the position map
 * entries inside it. If the current level lies outside the range, it is moved first. Speech
 * indicators, and warble tone indicators when pre-Napa, use fixed speech bounds. Others use a
 * minimum of 60 and a maximum returned by the injected callback for the indicator and preset.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class SetIndicatorLevelRangeRule
    {
        private readonly bool _isPreNapa;

        private readonly Func<IIndicator, int?, int> _getMaxToneLevel;

        private const int MinToneLevel = 60;

        /// <summary>
        /// Pre-Napa speech runs from 60 to 110, otherwise from 45 to 95.
        /// </summary>
        private int MinSpeechLevel => _isPreNapa ? MinToneLevel : 45;
        
        private int MaxSpeechLevel => _isPreNapa ? 110 : 95;

        public SetIndicatorLevelRangeRule(bool isPreNapa, Func<IIndicator, int?, int> getMaxToneLevel)
        {
            _isPreNapa = isPreNapa;
            _getMaxToneLevel = getMaxToneLevel;
        }

        public void Apply(IIndicator indicator, int? presetIndex)
        {
            var isSpeechIndicator = indicator.IndicatorStyle.Position == IndicatorStyle.Speech
                || (_isPreNapa && indicator.IndicatorStyle.Position == IndicatorStyle.WarbleTone);

            var maximumLevelForIndicator = isSpeechIndicator
                ? MaxSpeechLevel
                : _getMaxToneLevel(indicator, presetIndex);

            var minLevelForIndicator = isSpeechIndicator
                ? MinSpeechLevel
                : MinToneLevel;

            foreach (var positionMapItem in indicator.Level.PositionMap.ToOrderedEnumerable())
            {
                var isPositionWithinRange = positionMapItem.Key >= minLevelForIndicator && positionMapItem.Key <= maximumLevelForIndicator;

                if (!isPositionWithinRange && indicator.Level.Position == positionMapItem.Key)
                {
                    var previousEnabledState = indicator.Level.Enabled;
                    // Level is enabled for the move and restored afterwards, so the caller's
                    // enabled state is unchanged.
                    indicator.Level.Enabled = true;

                    // A lower enabled position is preferred. The upward search runs only when none
                    // exists.
                    if (!SetToLowerPosition(indicator.Level))
                    {
                        //There are no positions lower then this value, so we have to go higher :(
                        SetToHigherPosition(indicator.Level);
                    }

                    indicator.Level.Enabled = previousEnabledState;
                }

                // Example: a non-speech indicator with a maximum of 90 gets key 55 disabled, keys
                // 60 through 90 enabled, and key 95 disabled.
                positionMapItem.Value.Enabled = isPositionWithinRange;
            }
        }

        /// <summary>
        /// Scans downward from just below the current index and stops at the first enabled index.
        /// Returns false at index 0 or when no lower index is enabled.
        /// </summary>
        private static bool SetToLowerPosition(IIndexedAdjustment<int> level)
        {
            for (var j = level.PositionIndex - 1; j >= 0; j--)
            {
                if (!level.IsPositionIndexEnabled(j))
                {
                    continue;
                }

                level.PositionIndex = j;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors SetToLowerPosition but scans upward to the map's last index. If this also fails,
        /// the level stays where it was.
        /// </summary>
        private static bool SetToHigherPosition(IIndexedAdjustment<int> level)
        {
            for (var j = level.PositionIndex + 1; j < level.PositionMap.Count; j++)
            {
                if (!level.IsPositionIndexEnabled(j))
                {
                    continue;
                }

                level.PositionIndex = j;
                return true;
            }

            return false;
        }
    }
}
