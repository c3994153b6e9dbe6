/*
 * Gain-graph auto-centering: targets are checked or regenerated in dB gain, and the soft and loud
 * limits come from ModelGainSpectrums.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public class AutoCenterGain : AutoCenterGainAndOutputBase
{
    public AutoCenterGain() : base(LevelUnit.dBGain)
    {
    }

    public override int YAxisFloor { get => -20; }

    public override int YAxisCeiling { get => 90; }

    protected override Spectrum GetSoftSpectrum(IModelSpectrums displayCurves)
    {
        return ((ModelGainSpectrums)displayCurves).SoftSpectrum;
    }

    protected override Spectrum GetLoudSpectrum(IModelSpectrums displayCurves)
    {
        return ((ModelGainSpectrums)displayCurves).LoudSpectrum;
    }

    protected override Spectrum GetMaxSpectrum(IModelSpectrums displayCurves)
    {
        // Returning null makes the base class store 0 as the max-output ceiling, so that rule
        // never raises a gain window above zero.
        return null; // Not used for Gain
    }
}
