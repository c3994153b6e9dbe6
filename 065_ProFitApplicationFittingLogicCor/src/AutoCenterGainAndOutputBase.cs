/*
 * Computes a Y-axis window for one ear from the target and the response curves, then lets
 * visibility rules and the other ear move it. CalculateAutoCenter gathers candidate limits into
 * private fields: a window centered on the soft and loud targets, a floor from the soft curve at
 * 250, and ceilings from the loud and max-output curves. ApplyRules starts from the target window
 * and shifts it down or up by those candidates, depending on which curves are shown. Subclasses
 * only choose the target unit and which spectra feed each candidate. CalculateAutoCenter must run
 * before ApplyRules or NegotiateAutoCenter.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace ProFit.Application.FittingLogicCore;

public abstract class AutoCenterGainAndOutputBase : AutoCenterBase
{
    /// <summary>
    /// Candidate limits that CalculateAutoCenter fills and that ApplyRules and NegotiateAutoCenter
    /// read. When first computed, the target pair is exactly 100 apart.
    /// </summary>
    private int m_targetBasedYAxisMin;
    private int m_targetBasedYAxisMax;
    private int m_loudResponseBasedYAxisMax;
    private int m_softResponseBasedYAxisMin;
    private int m_maxOutputBasedYAxisMax;
    /// <summary>
    /// Unit the target must be in; a target whose soft entry uses any other unit is regenerated in
    /// this one.
    /// </summary>
    private readonly LevelUnit _targetLevelUnit;
    /// <summary>
    /// Set when CalculateAutoCenter received a null target, which makes ApplyRules start from a
    /// fixed 20 to 120 window. The spectrum overload never changes it.
    /// </summary>
    private bool _missingTargets;

    protected AutoCenterGainAndOutputBase(LevelUnit targetLevelUnit)
    {
        _targetLevelUnit = targetLevelUnit;
    }

    /// <summary>
    /// Takes the lowest soft-target value and the highest loud-target value and places the ceiling
    /// so the gap between them sits centered. Example: a soft minimum of 30 and a loud maximum of
    /// 80 give (100 - 50) / 2 + 80 = 105 before rounding and the ceiling check, with the floor 100
    /// below. A span over 100 makes the first term negative: 0 and 110 give -5 + 110 = 105.
    /// </summary>
    private void CalculateTargetBasedCentering(Spectrum softSpectrum, Spectrum loudSpectrum)
    {
        int min = int.MaxValue;
        int max = int.MinValue;
        if (softSpectrum != null)
        {
            for (int i = 0; i < softSpectrum.Count; i++)
            {
                min = Math.Min(min, Convert.ToInt32(softSpectrum.ValuesList[i]));
            }
        }

        if (loudSpectrum != null)
        {
            for (int i = 0; i < loudSpectrum.Count; i++)
            {
                max = Math.Max(max, Convert.ToInt32(loudSpectrum.ValuesList[i]));
            }
        }

        m_targetBasedYAxisMax = EnsureValidYAxisMax(RoundToNearest10((100 - (max - min)) / 2 + max));
        m_targetBasedYAxisMin = m_targetBasedYAxisMax - 100;
    }

    private void CalculateSoftResponseBasedCentering(Spectrum softSpectrum)
    {
        // Default used when the soft curve has no value at 250. ApplyRules only takes the soft
        // floor when it is below the current minimum, so 150 moves the window only when that
        // minimum is above 150.
        m_softResponseBasedYAxisMin = 150;
        if (softSpectrum.TryGetValue(250, out double dbAt250Hz))
        {
            // The 250 value is rounded down and clamped at 0 before the floor check, so a negative
            // soft response enters that check as 0.
            m_softResponseBasedYAxisMin = EnsureValidYAxisMin(Math.Max(0, RoundDownToNearest10(Convert.ToInt32(dbAt250Hz))));
        }
    }

    private void CalculateLoudResponseBasedCentering(Spectrum loudSpectrum)
    {
        m_loudResponseBasedYAxisMax = 0;
        // Ceiling candidate taken from the loud curve's maximum value.
        m_loudResponseBasedYAxisMax = EnsureValidYAxisMax(RoundUpToNearest10(Convert.ToInt32(loudSpectrum.GetMaxValue())));
    }

    private void CalculateMaxOutputBasedCentering(Spectrum maxOutputSpectrum)
    {
        m_maxOutputBasedYAxisMax = 0;
        m_maxOutputBasedYAxisMax = EnsureValidYAxisMax(RoundUpToNearest10(Convert.ToInt32(maxOutputSpectrum.GetMaxValue())));
    }

    public override void CalculateAutoCenter(IFittingInstrument fittingInstrument, ITarget target, IModelSpectrums displayCurves)
    {
        // Recorded before any regeneration. With a null target the target-based fields keep
        // whatever values they last held, and ApplyRules ignores them.
        _missingTargets = target == null;
        if (!_missingTargets)
        {
            // Only the soft entry's unit is checked. If no generation service is found, the target
            // is used in its original unit.
            if (target[InputLevelCategory.Soft].LevelUnit != _targetLevelUnit)
            {
                // If target is undefined or not in the correct units, generate it
                // This can occur on a non-fit fitting, for example
                ITargetGenerationService targetGenerationService = fittingInstrument.VirtualHearingAid.GetComponent<ITargetGenerationService>();
                if (targetGenerationService != null)
                {
                    // Regenerates the target for the current preset at the soft, average and loud
                    // input levels, in this class's unit.
                    target = targetGenerationService.GenerateTarget(
                        fittingInstrument.CurrentPresetIndex,
                        new[]
                        {
                            fittingInstrument.ModelAndTargetParameters.SoftInputLevel,
                            fittingInstrument.ModelAndTargetParameters.AverageInputLevel,
                            fittingInstrument.ModelAndTargetParameters.LoudInputLevel
                        },
                        fittingInstrument.ModelAndTargetParameters.Coupler,
                        _targetLevelUnit,
                        fittingInstrument.ModelAndTargetParameters.InputStimulus,
                        null,
                        null);
                }
            }

            // The narrowband soft and loud output spectra of the target, possibly regenerated,
            // feed the target window.
            CalculateTargetBasedCentering(target[InputLevelCategory.Soft].GetOutputSpectrum(Bandwidth.Narrowband), target[InputLevelCategory.Loud].GetOutputSpectrum(Bandwidth.Narrowband));
        }

        // Response-curve candidates are computed even without a target, so they can still move the
        // fixed fallback window.
        CalculateAutoCenterForResponseCurves(displayCurves);
    }

    /// <summary>
    /// Takes ready-made target spectra instead of an ITarget. It leaves _missingTargets as the last
    /// ITarget call set it, or false if that call never happened.
    /// </summary>
    public override void CalculateAutoCenter(Spectrum softTargetSpectrum, Spectrum loudTargetSpectrum, IModelSpectrums displayCurves)
    {
        CalculateTargetBasedCentering(softTargetSpectrum, loudTargetSpectrum);
        CalculateAutoCenterForResponseCurves(displayCurves);
    }

    protected abstract Spectrum GetSoftSpectrum(IModelSpectrums displayCurves);
    protected abstract Spectrum GetLoudSpectrum(IModelSpectrums displayCurves);
    protected abstract Spectrum GetMaxSpectrum(IModelSpectrums displayCurves);

    private void CalculateAutoCenterForResponseCurves(IModelSpectrums displayCurves)
    {
        CalculateSoftResponseBasedCentering(GetSoftSpectrum(displayCurves));
        CalculateLoudResponseBasedCentering(GetLoudSpectrum(displayCurves));
        Spectrum maxOutputSpectrum = GetMaxSpectrum(displayCurves);
        if (maxOutputSpectrum != null)
        {
            CalculateMaxOutputBasedCentering(maxOutputSpectrum);
        }
        else
        {
            // A stored 0 can only win the max-output rule when the current ceiling is below 0.
            m_maxOutputBasedYAxisMax = 0;
        }
    }

    /// <summary>
    /// Applies the rules in a fixed order, and each later one overrides the earlier ones while
    /// keeping the window 100 tall: first the start window, then the soft floor lowering it, then
    /// the max-output or loud ceiling raising it. Example: a target window of 10..110 with a
    /// visible soft floor of 0 becomes 0..100; a visible loud ceiling of 120 then makes it 20..120,
    /// which leaves the soft floor below the window.
    /// </summary>
    public override void ApplyRules(AutoCenterResponseVisibilityCriteria responseVisibilityCriteria)
    {
        if (_missingTargets)
        {
            m_YAxisMax = 120;
            m_YAxisMin = 20;
        }
        else
        {
            m_YAxisMax = m_targetBasedYAxisMax;
            m_YAxisMin = m_targetBasedYAxisMin;
        }

        if (responseVisibilityCriteria.SoftResponseVisible && m_softResponseBasedYAxisMin < m_YAxisMin)
        {
            m_YAxisMin = m_softResponseBasedYAxisMin;
            m_YAxisMax = m_YAxisMin + 100;
        }

        // Max output takes precedence: while it is visible, the loud ceiling is ignored even if
        // the loud curve is also visible.
        if (responseVisibilityCriteria.MaxOutputVisible)
        {
            // NOTE: In output mode we only need to worry about Max or Loud, but NOT both since thats isn't a display curve that appears together.. I guess.
            if (m_maxOutputBasedYAxisMax > m_YAxisMax)
            {
                m_YAxisMax = m_maxOutputBasedYAxisMax;
                m_YAxisMin = m_YAxisMax - 100;
            }
        }
        else if (responseVisibilityCriteria.LoudResponseVisible && m_loudResponseBasedYAxisMax > m_YAxisMax)
        {
            m_YAxisMax = m_loudResponseBasedYAxisMax;
            m_YAxisMin = m_YAxisMax - 100;
        }
    }

    /// <summary>
    /// Does nothing in this class, so the strategy's parameterless binaural negotiation leaves each
    /// side's window as computed.
    /// </summary>
    public override void NegotiateAutoCenter(AutoCenterBase otherSideAutoCenter)
    {
    }

    /// <summary>
    /// Merges the two ears only when their ceilings differ. Each candidate is widened to the lower
    /// floor or the higher ceiling, the rules are reapplied on this side with its own
    /// _missingTargets, and the result is copied to the other side, whose candidate fields stay
    /// unchanged. A merged target pair can span more than 100: 10..110 and 20..120 merge to
    /// 10..120. The merged candidates remain in this side's fields, so a later ApplyRules without a
    /// new CalculateAutoCenter reuses them.
    /// </summary>
    public override void NegotiateAutoCenter(AutoCenterResponseVisibilityCriteria responseVisibilityCriteria, AutoCenterBase otherSideAutoCenterBase)
    {
        var otherSideAutoCenter = otherSideAutoCenterBase as AutoCenterGainAndOutputBase;
        if (this.m_YAxisMax != otherSideAutoCenter.m_YAxisMax)
        {
            m_softResponseBasedYAxisMin = Math.Min(m_softResponseBasedYAxisMin, otherSideAutoCenter.m_softResponseBasedYAxisMin);
            m_loudResponseBasedYAxisMax = Math.Max(m_loudResponseBasedYAxisMax, otherSideAutoCenter.m_loudResponseBasedYAxisMax);
            m_maxOutputBasedYAxisMax = Math.Max(m_maxOutputBasedYAxisMax, otherSideAutoCenter.m_maxOutputBasedYAxisMax);
            m_targetBasedYAxisMax = Math.Max(m_targetBasedYAxisMax, otherSideAutoCenter.m_targetBasedYAxisMax);
            m_targetBasedYAxisMin = Math.Min(m_targetBasedYAxisMin, otherSideAutoCenter.m_targetBasedYAxisMin);

            ApplyRules(responseVisibilityCriteria);
            otherSideAutoCenter.m_YAxisMax = this.m_YAxisMax;
            otherSideAutoCenter.m_YAxisMin = this.m_YAxisMin;
        }
    }
}
