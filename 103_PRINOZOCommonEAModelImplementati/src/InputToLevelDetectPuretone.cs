using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Calculates, for a certain puretone input spectrum, the level at each 32chf and 16chf frequency (in dB SPL)
    /// </summary>
    public class InputToLevelDetectPuretone : InputToLevelDetect
    {
        /// <summary>
        /// Each tone runs through the model alone, and its loudest detected level becomes that
        /// tone's value. The output has the same definition and tone count as the input.
        /// </summary>
        public override Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            List<double> result = new List<double>();
            foreach (Tone tone in input.Tones)
            {
                Spectrum spectrum = new Spectrum(new[] { tone.Level }, new SpectrumDefinition(new[] { tone.Frequency }));
                result.Add(ProcessTowardsEarInternal(spectrum, modelInputSource, false).Max(t => t.Value));
            }
            return new Spectrum(result, input.Definition);
        }
    }
}
