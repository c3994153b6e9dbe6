using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Hands the reserve output adjustment of the feature to the band calculators, which are created before it.
    /// </summary>
    public interface ITinnitusReserveOutputProvider
    {
        IAdjustment<int> ReserveOutput { get; set; }
    }
}
