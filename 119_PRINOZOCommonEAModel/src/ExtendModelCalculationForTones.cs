/*
 * Adapts spectrum-based model calculations to single tones and tone lists. Each single-tone helper
 * wraps the tone in a one-frequency Spectrum, runs the calculation with a throwaway
 * IntermediateModelData, and pulls the tone at the input frequency back out.
 * ProcessTonesIndependentlyTowardsEar moves frequencies that are not multiples of 100 onto their
 * neighbouring multiples and processes each of those as its own single tone. It then reads the
 * results back in input order, interpolating where an input frequency was not processed directly.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel
{
    public static class ExtendModelCalculationForTones
    {
        public static Tone ProcessTowardsEar(this IModelCalculation calc,
                                             Tone input,
                                             MecoModelInputSource modelInputSource)
        {
            // The calculation may write intermediate data through the ref parameter; that data is
            // discarded here.
            var dummy = new IntermediateModelData();
            var result = calc.ProcessTowardsEar(new Spectrum(new[] { input }, new SpectrumDefinition(new[] { input.Frequency })),
                                                modelInputSource,
                                                ref dummy);
            // If the result has no tone defined at exactly the input frequency, the value is
            // interpolated from the result instead.
            return result.GetToneDefinedForFrequency(input.Frequency)
                   ?? result.InterpolateForFrequency(input.Frequency);
        }

        public static Tone ProcessAwayFromEar(this IBiDirectionalModelCalculation calc,
                                              Tone input,
                                              MecoModelInputSource modelInputSource)
        {
            var dummy = new IntermediateModelData();
            var result = calc.ProcessAwayFromEar(new Spectrum(new[] { input }, new SpectrumDefinition(new[] { input.Frequency })),
                                                 modelInputSource,
                                                 ref dummy);
            // Unlike ProcessTowardsEar there is no interpolation fallback: First throws if no
            // result tone has exactly the input frequency.
            return result.Tones.First(t => t.Frequency == input.Frequency);
        }

        /// <summary>
        /// Processes a set of tones as if they were individual tones.  Used to work around using whitenoise for tone-like inputs.
        /// </summary>
        /// <param name="calc"></param>
        /// <param name="input"></param>
        /// <param name="modelInputSource"></param>
        /// <returns></returns>
        public static IEnumerable<Tone> ProcessTonesIndependentlyTowardsEar(this IModelCalculation calc,
                                                                            IEnumerable<Tone> input,
                                                                            MecoModelInputSource modelInputSource)
        {
            // Avoids a copy when the caller already passed an array.
            var inputTones = (input as Tone[])??input.ToArray();
            var frequencies = inputTones.Select(x => x.Frequency).ToArray();
            var dict = new Dictionary<int, Tone>(inputTones.Length);
            foreach (var tone in inputTones)
            {
                // Example: a 1250 Hz tone adds 1200 and 1300 at its own level, while a 1200 Hz
                // tone is added as-is; only the first tone claiming a frequency is kept.
                if (tone.Frequency % 100 != 0) /* if this is not a frequency hit on getting corrections table.. */
                {
                    int lowerFrequency = (tone.Frequency / 100) * 100;
                    int upperFrequency = (tone.Frequency / 100 + 1) * 100;
                    // A tone below 100 Hz gives a lower bound of 0, which is skipped, so only the
                    // upper neighbour is processed.
                    if (!dict.Keys.Contains(lowerFrequency) && lowerFrequency > 0)
                        dict.Add(lowerFrequency, new Tone(lowerFrequency, tone.Level));
                    if (!dict.Keys.Contains(upperFrequency))
                        dict.Add(upperFrequency, new Tone(upperFrequency, tone.Level));
                }
                else
                {
                    if (!dict.Keys.Contains(tone.Frequency))
                        dict.Add(tone.Frequency, tone);
                }
            }
            // Each frequency passes through the calculation separately as a one-tone spectrum, so
            // tones do not affect one another's results.
            var results = dict.Values.Select(t => calc.ProcessTowardsEar(t, modelInputSource)).ToList();

            var spectrumToget =
                new Spectrum(results, new SpectrumDefinition(results.Select(x => x.Frequency))); 
            var toReturnResults = new List<Tone>(spectrumToget.Count);

            // preserve the order of the input frequencies in the output.
            foreach (var f in frequencies)
            {
                // A directly processed frequency such as 1200 is copied; an off-grid one such as
                // 1250 is interpolated from the processed spectrum of 1200 and 1300.
                if (spectrumToget.Definition.Frequencies.Contains(f))
                {
                    toReturnResults.Add(new Tone(f, spectrumToget[f]));
                }
                else
                {
                    toReturnResults.Add(spectrumToget.InterpolateForFrequency(f));
                }
            }

            return toReturnResults;
        }
    }
}
