using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// A position item of a fitting adjustment's own position map (FittingPositionMap).
    /// </summary>
    public interface IFittingPositionItem : IPositionItem
    {
    }
}
