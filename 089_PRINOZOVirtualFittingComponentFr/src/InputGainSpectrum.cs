/*
 * Pairs one set of five input gain kneepoints with each frequency of a spectrum definition,
 * through the generic spectrum base.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class InputGainSpectrum : SpectrumBase<InputGainKneepoints>
    {
        public InputGainSpectrum(
            InputGainKneepoints[] values,
            SpectrumDefinition spectrumDefinition)
            : base(values, spectrumDefinition)
        {
        }
    }
}
