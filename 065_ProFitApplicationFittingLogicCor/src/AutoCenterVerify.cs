/*
 * Verify-graph auto-centering in dB SPL that uses the fifty and ninety verify curves as its soft
 * and loud responses and includes a maximum-output curve.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public class AutoCenterVerify : AutoCenterGainAndOutputBase
{
    public AutoCenterVerify() : base(LevelUnit.dBSpl)
    {
    }

    protected override Spectrum GetSoftSpectrum(IModelSpectrums displayCurves)
    {
        // The fifty curve takes the soft role, so its value at 250 sets the soft floor candidate.
        return ((VerifyLoudnessSpectrums)displayCurves).FiftySpectrum;
    }

    protected override Spectrum GetLoudSpectrum(IModelSpectrums displayCurves)
    {
        return ((VerifyLoudnessSpectrums)displayCurves).NinetySpectrum;
    }

    protected override Spectrum GetMaxSpectrum(IModelSpectrums displayCurves)
    {
        return ((VerifyLoudnessSpectrums)displayCurves).MaxSpectrum;
    }
}
