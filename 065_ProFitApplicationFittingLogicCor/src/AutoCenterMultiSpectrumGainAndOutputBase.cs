/*
 * Centers a 100-tall window on the current preset's curve in one step, setting the final limits
 * directly instead of gathering candidates for rules.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public abstract class AutoCenterMultiSpectrumGainAndOutputBase : AutoCenterBase
{
    public override void CalculateAutoCenter(IFittingInstrument fittingInstrument, ITarget target, IModelSpectrums displayCurves)
    {
        var multiSpectrumDisplayCurve = displayCurves as MultispectrumSpectrums;
        var spectrum = multiSpectrumDisplayCurve![fittingInstrument.CurrentPresetIndex];

        int min = int.MaxValue;
        int max = int.MinValue;
        // The ceiling uses every frequency, but the floor uses only 125 and 6000. Example: a peak
        // of 80 and a value of 40 at those frequencies give (100 - 40) / 2 = 30 plus the rounded
        // midpoint of 60, and that sum is then rounded and checked.
        foreach (var frequency in spectrum.Frequencies)
        {
            double value = spectrum[frequency];
            max = Math.Max(max, Convert.ToInt32(value));
            if (frequency is 125 or 6000)
            {
                min = Math.Min(min, Convert.ToInt32(value));
            }
        }

        m_YAxisMax = EnsureValidYAxisMax(RoundToNearest10((100 - (max - min)) / 2 + RoundToNearest10((max + min) / 2)));
        m_YAxisMin = m_YAxisMax - 100;
    }
}
