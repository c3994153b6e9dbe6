using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// One indicator of a hearing aid: the event it sounds for, whether it is on, and its style, phrase, level and
    /// frequency.
    /// </summary>
    public interface IIndicator
    {
        IndicatorEvent IndicatorType { get; }

        IIndexedAdjustment<int> Level { get; }

        IAdjustment<int> Frequency { get; }

        IAdjustment<bool> Enabled { get; }

        IAdjustment<IndicatorStyle> IndicatorStyle { get; }

        IAdjustment<bool> PreCueEnabled { get; }

        IAdjustment<IndicatorPhrase> IndicatorPhrase { get; }

        IReadOnlyList<string> IndicatorAccessGroupNames { get; }

        /// <summary>
        /// The preset the indicator belongs to; null for an indicator of the whole hearing aid.
        /// </summary>
        int? PresetIndex { get; }

        /// <summary>
        /// The level relative to the default level of the indicator.
        /// </summary>
        int GetRelativeLevel();
    }
}
