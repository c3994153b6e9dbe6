/*
 * Pairs an indicator event with an indicator, and both constructor arguments pass through
 * ThrowIfNull before they are stored in read-only properties.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

public class ContextualVolumeControlIndicatorData
{
    public IndicatorEvent MainVolumeControlIndicatorType { get; }
    public IIndicator ContextualVolumeControlIndicator { get; }
    
    public ContextualVolumeControlIndicatorData(IndicatorEvent mainVolumeControlIndicatorType, IIndicator contextualVolumeControlIndicator)
    {
        MainVolumeControlIndicatorType = mainVolumeControlIndicatorType.ThrowIfNull();
        ContextualVolumeControlIndicator = contextualVolumeControlIndicator.ThrowIfNull();
    }
}
