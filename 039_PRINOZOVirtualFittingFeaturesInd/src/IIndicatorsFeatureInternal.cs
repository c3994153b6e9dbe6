using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// What the indicator rules and the fitting services read of the indicators feature beyond its public surface.
    /// </summary>
    public interface IIndicatorsFeatureInternal : IIndicatorsFeature
    {
        bool IsInitialDeserializationCompleted { get; }

        IDictionary<IndicatorKey, IIndicator> AllIndicatorsWithIndicatorKeys { get; }

        bool IsIndicatorStyleMirrorRunning(IndicatorKey indicatorKey);
    }
}
