/*
 * Builds a child adjustment for one environment choice on a side, and is told whether the opposite
 * side also supports the adjustment.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public interface IChildFittingAdjustmentProvider
    {
        IAdjustment<EnvironmentName> CreateChildAdjustment(EnvironmentName choice, FittingSide currentSide, bool otherSideSupportsAdjustment);
    }
}
