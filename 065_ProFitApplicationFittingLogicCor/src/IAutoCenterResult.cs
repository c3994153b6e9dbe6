/*
 * Integer maximum and minimum for a Y axis, as an auto-center result.
 */
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingLogicCore
{
    public interface IAutoCenterResult
    {
        int YAxisMax { get; }
        int YAxisMin { get; }
    }
}
