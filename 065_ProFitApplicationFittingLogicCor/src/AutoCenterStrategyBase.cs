/*
 * Turns the per-ear auto-centers of one curve type into a single Y-axis window for the fitted
 * side. CalculateAutoCenter fills each included ear and then copies the limits from the left or
 * right ear; for a binaural fit it negotiates first and reads the left ear. ApplyCriteriaRules
 * must follow, because the gain and output auto-centers only settle their limits there, from
 * candidates stored by CalculateAutoCenter. Each call first resets the result to 0..100, which
 * stays if SupportedSide matches no case.
 */
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public abstract class AutoCenterStrategyBase : IAutoCenterResult
{
    /// <summary>
    /// Supplies SupportedSide, which is read on each call, so the fitted side can change between
    /// calls.
    /// </summary>
    private readonly FittingDataManager _fittingDataManager;

    protected AutoCenterStrategyBase(FittingDataManager dataManager)
    {
        _fittingDataManager = dataManager;
    }

    protected abstract AutoCenterBase LeftAutoCenter { get; }

    protected abstract AutoCenterBase RightAutoCenter { get; }

    /// <summary>
    /// Any side other than Left or Right, including Binaural, returns null.
    /// </summary>
    public AutoCenterBase GetAutoCenterBase(FittingSide side)
    {
        switch (side)
        {
            case FittingSide.Right:
                return RightAutoCenter;
            case FittingSide.Left:
                return LeftAutoCenter;
        }

        return null;
    }

    public int YAxisMin { get; private set; }

    public int YAxisMax { get; private set; }

    public void CalculateAutoCenter(
        IFittingInstrument leftFi,
        IFittingInstrument rightFi,
        ITarget leftTarget,
        ITarget rightTarget,
        IModelSpectrums leftDisplayCurves,
        IModelSpectrums rightDisplayCurves)
    {
        YAxisMin = 0;
        YAxisMax = YAxisMin + 100;

        // A side is computed only when it is fitted and has curves. A skipped side keeps its
        // previous values.
        if (leftDisplayCurves != null && _fittingDataManager.SupportedSide.IsSideIncluded(FittingSide.Left))
        {
            LeftAutoCenter.CalculateAutoCenter(leftFi, leftTarget, leftDisplayCurves);
        }

        if (rightDisplayCurves != null && _fittingDataManager.SupportedSide.IsSideIncluded(FittingSide.Right))
        {
            RightAutoCenter.CalculateAutoCenter(rightFi, rightTarget, rightDisplayCurves);
        }

        switch (_fittingDataManager.SupportedSide)
        {
            case FittingSide.Left:
                {
                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Right:
                {
                    YAxisMin = RightAutoCenter.YAxisMin;
                    YAxisMax = RightAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Binaural:
                {
                    // Negotiate on the right side for now; doing it this way
                    // only requires one call to NegotiateAutoCenter.
                    RightAutoCenter.NegotiateAutoCenter(LeftAutoCenter);
                    // The left side's values are read. With the gain and output auto-centers this
                    // parameterless negotiation does nothing, so they are that side's own result.
                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
        }
    }

    /// <summary>
    /// Same flow with ready-made target spectra. Unlike the other overload, it does not skip a side
    /// whose display curves are null.
    /// </summary>
    public void CalculateAutoCenter(
        Spectrum leftSoftTarget,
        Spectrum leftLoudTarget,
        Spectrum rightSoftTarget,
        Spectrum rightLoudTarget,
        IModelSpectrums leftDisplayCurves,
        IModelSpectrums rightDisplayCurves)
    {
        YAxisMin = 0;
        YAxisMax = YAxisMin + 100;

        if (_fittingDataManager.SupportedSide.IsSideIncluded(FittingSide.Left))
        {
            LeftAutoCenter.CalculateAutoCenter(leftSoftTarget, leftLoudTarget, leftDisplayCurves);
        }

        if (_fittingDataManager.SupportedSide.IsSideIncluded(FittingSide.Right))
        {
            RightAutoCenter.CalculateAutoCenter(rightSoftTarget, rightLoudTarget, rightDisplayCurves);
        }

        switch (_fittingDataManager.SupportedSide)
        {
            case FittingSide.Left:
                {
                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Right:
                {
                    YAxisMin = RightAutoCenter.YAxisMin;
                    YAxisMax = RightAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Binaural:
                {
                    // Negotiate on the right side for now; doing it this way
                    // only requires one call to NegotiateAutoCenter.
                    RightAutoCenter.NegotiateAutoCenter(LeftAutoCenter);
                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
        }
    }

    // After this function is called, YAxisMin and YAxisMax will be correct for the supported Side.
    public void ApplyCriteriaRules(AutoCenterResponseVisibilityCriteria responseVisibilityCriteria)
    {
        YAxisMin = 0;
        YAxisMax = YAxisMin + 100;

        // Call ApplyRules on both sides,
        // since we need to see the different values

        switch (_fittingDataManager.SupportedSide)
        {
            // A one-sided fit applies the rules to that side only, and the other side's stored
            // limits stay untouched.
            case FittingSide.Left:
                {
                    LeftAutoCenter.ApplyRules(responseVisibilityCriteria);
                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Right:
                {
                    RightAutoCenter.ApplyRules(responseVisibilityCriteria);
                    YAxisMin = RightAutoCenter.YAxisMin;
                    YAxisMax = RightAutoCenter.YAxisMax;
                    break;
                }
            case FittingSide.Binaural:
                {
                    // With the gain and output auto-centers, when the two applied ceilings differ,
                    // the right side merges the candidates and copies its window into the left
                    // side, so the left limits read below are the agreed window. Equal ceilings
                    // leave each side as it is.
                    LeftAutoCenter.ApplyRules(responseVisibilityCriteria);
                    RightAutoCenter.ApplyRules(responseVisibilityCriteria);

                    // Negotiate on the right side for now; doing it this way
                    // only requires one call to NegotiateAutoCenter.
                    RightAutoCenter.NegotiateAutoCenter(responseVisibilityCriteria, LeftAutoCenter);

                    YAxisMin = LeftAutoCenter.YAxisMin;
                    YAxisMax = LeftAutoCenter.YAxisMax;
                    break;
                }
        }
    }
}
