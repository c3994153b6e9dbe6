/*
 * Exposes one preset's indicators keyed by event, so there is at most one indicator per event,
 * plus a default phrase.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The indicators of one preset.
    /// </summary>
    public interface IIndicatorsFeaturePreset : IFeaturePreset
    {
        IReadOnlyDictionary<IndicatorEvent, IIndicator> Indicators { get; }

        IndicatorPhrase GetDefaultIndicatorPhrase();
    }
}
