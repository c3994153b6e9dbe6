/*
 * Presents an instrument's target curves as a lazily enumerated sequence of spectrum calculations:
 * soft, moderate and loud in that order, then a maximum target only when the target holds one.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.TechnicalToolbox
{
    public class TargetCurveCalculations : IEnumerable<SpectrumCalculation>
    {
        private readonly IFittingInstrument _instrument;

        public TargetCurveCalculations(IFittingInstrument instrument)
        {
            _instrument = instrument;
        }

        /// <summary>
        /// The iterator runs anew on each pass, so every enumeration reads the current target and
        /// builds fresh calculations.
        /// </summary>
        public IEnumerator<SpectrumCalculation> GetEnumerator()
        {
            yield return _instrument.Target.SoftTargetCalculation();
            yield return _instrument.Target.ModerateTargetCalculation();
            yield return _instrument.Target.LoudTargetCalculation();
            // Only the maximum category is checked, so a pass yields three items without it and
            // four with it.
            if (_instrument.Target.ContainsKey(InputLevelCategory.Maximum))
            {
                yield return _instrument.Target.MaxTargetCalculation();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
