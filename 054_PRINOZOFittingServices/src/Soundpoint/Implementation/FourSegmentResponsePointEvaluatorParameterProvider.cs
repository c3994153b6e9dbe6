/*
 * Derives per-band slopes of the gain curve between adjacent kneepoints for one preset, as extra
 * inputs for evaluating response points. It reads three kneepoint threshold curves and the three
 * gain curves that match them, all keyed by preset index. It returns two slope arrays under
 * identifiers that carry no preset index. The two properties name the first kneepoint threshold
 * and the gain at it.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;

    public class FourSegmentResponsePointEvaluatorParameterProvider : IResponsePointEvaluatorParameterProvider
    {
        public DigitalInstrumentValues GetParameterValues(InstrumentValues mecoInstrumentValues, int presetIndex)
        {
            var result = new DigitalInstrumentValues();
            var threshold1 = (IList<ReadOnlyAcousticValuePair<double>>)mecoInstrumentValues[new ParameterIdentifier("TK1", presetIndex)];
            var threshold2 = (IList<ReadOnlyAcousticValuePair<double>>)mecoInstrumentValues[new ParameterIdentifier("TK2", presetIndex)];
            var threshold3 = (IList<ReadOnlyAcousticValuePair<double>>)mecoInstrumentValues[new ParameterIdentifier("TK3", presetIndex)];

            var gain1 = (IList<double>)mecoInstrumentValues[new ParameterIdentifier("GTK1", presetIndex)];
            var gain2 = (IList<double>)mecoInstrumentValues[new ParameterIdentifier("GTK2", presetIndex)];
            var gain3 = (IList<double>)mecoInstrumentValues[new ParameterIdentifier("GTK3", presetIndex)];

            // The band count comes from TK1 alone, so the other five curves need at least that
            // many entries or indexing throws.
            var slopeBetweenTK1and2 = new List<double>(threshold1.Count);
            var slopeBetweenTK2and3 = new List<double>(threshold1.Count);

            for (var bandIndex = 0; bandIndex < threshold1.Count; bandIndex++)
            {
                // For each band, the kneepoint's acoustic value is the x coordinate and the gain
                // at that kneepoint is the y coordinate, with the lower kneepoint passed first.
                slopeBetweenTK1and2.Add(MathExtensions.CalculateSlope(threshold1[bandIndex].AcousticValue, gain1[bandIndex], threshold2[bandIndex].AcousticValue, gain2[bandIndex]));
                slopeBetweenTK2and3.Add(MathExtensions.CalculateSlope(threshold2[bandIndex].AcousticValue, gain2[bandIndex], threshold3[bandIndex].AcousticValue, gain3[bandIndex]));
            }

            // The results are stored as arrays under identifiers without a preset index, unlike
            // the inputs, which are read per preset.
            result.Add(new ParameterIdentifier("SlopeBetweenTK1and2inSpeechMusicMECO"), slopeBetweenTK1and2.ToArray());
            result.Add(new ParameterIdentifier("SlopeBetweenTK2and3inSpeechMusicMECO"), slopeBetweenTK2and3.ToArray());

            return result;
        }

        public ParameterIdentifier ThresholdKneepoint1ParameterIdentifier => new ParameterIdentifier("TK1");

        public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier => new ParameterIdentifier("GTK1");
    }
}
