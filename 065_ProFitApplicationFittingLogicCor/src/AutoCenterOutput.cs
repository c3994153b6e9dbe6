/*
 * Output-graph auto-centering in dB SPL that takes the soft, loud and maximum-output spectra from
 * ModelOutputSpectrums.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public class AutoCenterOutput : AutoCenterGainAndOutputBase
{
    public AutoCenterOutput() : base(LevelUnit.dBSpl)
    {
    }

    protected override Spectrum GetSoftSpectrum(IModelSpectrums displayCurves)
    {
        return ((ModelOutputSpectrums)displayCurves).SoftSpectrum;
    }

    protected override Spectrum GetLoudSpectrum(IModelSpectrums displayCurves)
    {
        return ((ModelOutputSpectrums)displayCurves).LoudSpectrum;
    }

    /// <summary>
    /// Supplying the maximum-output curve lets the max-output rule raise the window when that curve
    /// is visible.
    /// </summary>
    protected override Spectrum GetMaxSpectrum(IModelSpectrums displayCurves)
    {
        return ((ModelOutputSpectrums)displayCurves).MaxSpectrum;
    }
}
