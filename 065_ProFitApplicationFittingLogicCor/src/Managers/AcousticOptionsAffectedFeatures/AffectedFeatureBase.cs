/*
 * Holds the state shared by the affected features, namely the instrument pair. It also works out
 * which sides need their feature data cleared by calling each subclass's NeedToClearFeatureData
 * once per side.
 */
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public abstract class AffectedFeatureBase : IAffectedFeature
{
    public abstract AffectedFeatureType AffectedFeatureType { get; }

    public abstract Task ClearFeatureForSidesAsync(FittingSide sidesToClear);

    public abstract bool NeedToClearFeatureData(IFittingInstrument fittingInstrument);

    protected AffectedFeatureBase(IReadOnlyPair<IFittingInstrument> instruments)
    {
        // Any instrument without a VirtualHearingAid is stored as null, so NeedToClearFeatureData
        // can receive null for that side.
        SupportedInstruments = instruments.ThrowIfNull(nameof(instruments))
            .Convert<IFittingInstrument>(x => x.VirtualHearingAid != null ? x : null);
    }

    protected IReadOnlyPair<IFittingInstrument> SupportedInstruments { get; set; }

    public virtual bool IsEager { get; }

    public virtual string FeatureDisplayName { get; }

    /// <summary>
    /// If no side is passed (the default value), the pair's SupportedSide is checked. Each single
    /// side for which the subclass reports data to clear is added to the result. If no side
    /// qualifies, the result is None.
    /// </summary>
    public FittingSide GetSidesToClearFeatureData(FittingSide sidesToCheck = default)
    {
        FittingSide sidesToClear = FittingSide.None;

        if (sidesToCheck == default)
        {
            sidesToCheck = SupportedInstruments.SupportedSide;
        }

        foreach (Side side in sidesToCheck.GetSingleDormerex2SideIterator())
        {
            if (NeedToClearFeatureData(SupportedInstruments[side]))
            {
                sidesToClear = sidesToClear.AddSide(side);
            }
        }

        return sidesToClear;
    }
}
