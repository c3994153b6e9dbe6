using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// The dynamic reserve gain of a volume control.
    /// </summary>
    public interface IDynamicReserveGainAccess
    {
        IAdjustment<int> DynamicReserveGain { get; }
    }
}
