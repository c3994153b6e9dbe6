using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// A rule that mirrors an indicator style from the other side, and says while it is doing so.
    /// </summary>
    public interface IIndicatorStyleMirrorRule : IAdjustmentPositionDependencyRule<IndicatorStyle, IndicatorStyle>
    {
        bool IsIndicatorStyleMirrorRunning { get; }
    }
}
