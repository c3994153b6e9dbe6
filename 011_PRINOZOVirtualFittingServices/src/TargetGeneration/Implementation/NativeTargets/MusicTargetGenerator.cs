/*
 * Builds a music target for one ear from its air conduction thresholds. GenerateTarget converts
 * the thresholds to a spectrum and resamples it onto ten audiogram frequencies. From those ten
 * values it takes two weighted sums, and the larger one becomes the flat gain gFlat. It also
 * carries the curve through two more resamplings and a FittingSpectrum.
 * Get500HzSpectrumFrom100HzSpectrum then collapses the 100 Hz output into 16 bands. These bands
 * are combined with two fixed 16-band spectra to give every array of the target. Both features
 * marked NeedsDependency are read on each call.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
// ReSharper disable ImplicitlyCapturedClosure

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;


namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class MusicTargetGenerator : IMusicTargetGenerator
    {
        /// <summary>
        /// Marked for injection rather than passed to the constructor; GenerateTarget reads the
        /// thresholds for the requested side from it.
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature = null;

        /// <summary>
        /// Supplies the spectrum definition that the third resampling step maps onto.
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider = null;

        /// <summary>
        /// The converted audiogram is resampled onto these ten frequencies. The ten-entry
        /// coefficient arrays in GenerateTarget are indexed in the same order, so the counts must
        /// stay equal.
        /// </summary>
        private readonly int[] _audiogramFrequencies = {250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000};

        /// <summary>
        /// Only entries 0 to 6 are read: GenerateTarget keeps entries 0 to 5 and repeats entry 6
        /// for the remaining ten bands.
        /// </summary>
        private readonly double[] _softSpectrum =
            {
                58, 58, 51, 47, 46, 44, 42, 39, 36, 34, 32, 31, 30, 30, 29, 29
            };

        /// <summary>
        /// Used the same way as _softSpectrum: entries 0 to 5 are kept and entry 6 is repeated, so
        /// entries 7 to 15 are never read.
        /// </summary>
        private readonly double[] _loudSpectrum =
            {
                70, 69, 68, 64, 60, 59, 58, 55, 52, 49, 47, 45, 44, 43, 42, 41
            };

        private IAudiogramSpectrumConverter _audiogramSpectrumConverter;

        /// <summary>
        /// Gives slopeMax = 1 - 1/3, about 0.667, which scales how far gtk_max can rise above
        /// gFlat.
        /// </summary>
        private readonly double _crMax = 3;

        private ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// The logger is bound to a category once here and reused for every debug line.
        /// </summary>
        public MusicTargetGenerator(IAudiogramSpectrumConverter audiogramSpectrumConverter, Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        /// <summary>
        /// All five arrays handed to MusicTarget have 16 entries, one per band of
        /// Get500HzSpectrumFrom100HzSpectrum.
        /// </summary>
        public IMusicTarget GenerateTarget(Side side)
        {
            var patientAirConThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, FittingFormulaName.Music);
            // Without thresholds no spectrum can be built, so the call fails with an exception
            // rather than returning a partial target.
            if (patientAirConThresholds == null)
            {
                throw new InvalidOperationException("No air conduction thresholds.");
            }

            var audiogramSpectrum = _audiogramSpectrumConverter.ToSpectrum(patientAirConThresholds);

            _categorizedLogger.Debug(FormattableString.Invariant($"Music target audiogram {audiogramSpectrum.ToString("f3")}"));

            // TEQ (addition to maximum)
            var teqArray2Median = Enumerable.Repeat(_loudSpectrum.ElementAt(6), 10);
            // Worked out: 70, 69, 68, 64, 60, 59, followed by entry 6 (58) ten times, giving 16
            // values.
            double[] teq = _loudSpectrum.Take(6).Concat(teqArray2Median).ToArray();

            // TEQ target (speech)
            var softArrayMedian = Enumerable.Repeat(_softSpectrum.ElementAt(6), 10);
            // The soft values 58, 58, 51, 47, 46, 44, then entry 6 (42) ten times, each lowered by
            // 6. This gives 52, 52, 45, 41, 40, 38 and then 36 ten times.
            double[] gs = _softSpectrum.Take(6).ToArray().Concat(softArrayMedian).ToArray().Select(x => x - 6d).ToArray();

            // The 18 values pair one to one with the 18 frequencies of the definition below.
            var threeKhzNormalizingSpectrum =
                new Spectrum(
                    new double[]
                        {
                            20.5,
                            15.8,
                            13.7,
                            12.5,
                            11.6,
                            11.1,
                            10.9,
                            10.9,
                            10.9,
                            11.2,
                            10.3,
                            8.7,
                            6.4,
                            4.7,
                            4.1,
                            8.7,
                            17.8,
                            25.1
                        },
                    new SpectrumDefinition(
                    new[]
                        {
                            160,
                            200,
                            250,
                            315,
                            400,
                            500,
                            630,
                            800,
                            1000,
                            1250,
                            1600,
                            2000,
                            2500,
                            3150,
                            4000,
                            5000,
                            6300,
                            8000
                        }));

            // The result is used twice: as the start of the resampling chain and as hl_values for
            // the weighted sums.
            var audiogramForNormalizingAdaptedToSpectralItemsFrequencies = audiogramSpectrum.AdaptWithInterpolation(
                new SpectrumDefinition(_audiogramFrequencies),
                InterpolationAlgorithm.CatmullRomSplines);
            // Linear resampling onto the 18-point grid gives the same definition as
            // threeKhzNormalizingSpectrum, so the two can be combined with the + operator.
            var audiogramForNormalizingAdaptedTo3kHzSpectralValues = audiogramForNormalizingAdaptedToSpectralItemsFrequencies.AdaptWithInterpolation(
                    threeKhzNormalizingSpectrum.Definition, InterpolationAlgorithm.Linear) + threeKhzNormalizingSpectrum;

            var audiogramForNormalizingAdaptedToSpectralPlusThreeKhzNormalizingFrequencies = audiogramForNormalizingAdaptedTo3kHzSpectralValues.AdaptWithInterpolation(
                    _modelSpectrumProvider.GetInputSpectrumDefinition(), InterpolationAlgorithm.Linear);

            // Wraps the curve with an empty companion spectrum on the same definition so that
            // GetOutputSpectrum can return it at 100 Hz resolution.
            var audiogram_insertion_SPL2 =
                new FittingSpectrum(
                    audiogramForNormalizingAdaptedToSpectralPlusThreeKhzNormalizingFrequencies,
                    Bandwidth.Wideband,
                    new Spectrum(audiogramForNormalizingAdaptedToSpectralPlusThreeKhzNormalizingFrequencies.Definition),
                    50,
                    CouplerMode.Insert,
                    InputStimulusType.ToneSpeechWeighted,
                    LevelUnit.dBSPL);
            // Always 16 bands, one per entry added in Get500HzSpectrumFrom100HzSpectrum, and lined
            // up index by index with gs and teq.
            var audiogram_insertion_500hz = Get500HzSpectrumFrom100HzSpectrum(audiogram_insertion_SPL2.GetOutputSpectrum(Bandwidth.HundredHz));
            // Entry i multiplies hl_values[i], so the order follows _audiogramFrequencies; gl_copy
            // is paired the same way.
            var p1_copy = new[]
                              {
                                  0.0329639994290784,
                                  0.019051394197368,
                                  -0.00520212253990006,
                                  0.00720191600815172,
                                  0.00821718154324692,
                                  0.0663050556394979,
                                  -0.00478403731663694,
                                  0.057210483134883,
                                  0.0130366911195189,
                                  0.00222348440918458
                              };
            var gl_copy = new[]
                              {
                                  0.0537209613411955,
                                  0.0524904353590771,
                                  -0.00224616032253683,
                                  0.155056177897276,
                                  0.0285602279343773,
                                  0.115698792708625,
                                  -0.00343974163235725,
                                  0.0477027749088427,
                                  0.0209898534875765,
                                  0.00370716144584689
                              };
            var hl_values = audiogramForNormalizingAdaptedToSpectralItemsFrequencies.ValuesList;

            // Dot product of p1_copy with the ten audiogram values plus a fixed offset; value2 is
            // built the same way from gl_copy.
            var value1 = p1_copy.Select((t, index) => t * hl_values[index]).Sum();
            value1 += -1.64063498610583d;

            var value2 = gl_copy.Select((t, index) => t * hl_values[index]).Sum();
            value2 += -16.3949331719273d;

            // Example: value1 = 12 and value2 = 9 give gFlat = 12. That value fills every cri
            // entry and floors gt_ref.
            var gFlat = Math.Max(value1, value2);

            // The lambda ignores its argument; teq only sets the length.
            double[] cri = teq.Select(x => gFlat).ToArray();
            var audibilityThreshSpl500HzValues = audiogram_insertion_500hz.ValuesList;

            // Per band, the threshold minus gs, clamped at zero. Example: threshold 60 with gs 52
            // gives 8, and threshold 40 gives 0.
            var gtReference = gs.Select((t, index) => Math.Max(0, audibilityThreshSpl500HzValues[index] - t)).ToList();

            var gt_ref = gtReference.Select(x => Math.Max(x, gFlat)).ToArray();

            // Find the maximum slope
            var slopeMax = 1 - 1 / _crMax;

            // Upper limit per band. In band 0, teq 70 and gs 52 leave a gap of 18, so the limit is
            // gFlat + 12.
            var gtk_max = gs.Select((x, i) => gFlat + slopeMax * (teq[i] - x)).ToArray();

            var maxTattleValues = gt_ref.Select((x, i) => Math.Min(x, gtk_max[i])).ToArray();

            // Walks from the highest band down so that each band ends no more than 6 below the
            // band above it. A raise carries downward: 0, 0, 30 becomes 18, 24, 30. Bands are only
            // ever raised.
            for (var ii = gtReference.Count - 1; ii >= 1; ii--)
            {
                maxTattleValues[ii - 1] = Math.Max(maxTattleValues[ii - 1], maxTattleValues[ii] + -6);
            }

            // Example for band 0 with gFlat 10 and maxTattleValues 16: 18 / (70 + 10 - 52 - 16) =
            // 18 / 12 = 1.5.
            var compressionRatios = gs.Select((x, i) => (teq[i] - x) / (teq[i] + gFlat - (x + maxTattleValues[i]))).ToArray();

            return new MusicTarget(gs, maxTattleValues, teq, cri, compressionRatios);
        }

        /// <summary>
        /// Sums the power of the 100 Hz points in each of 16 fixed bands and converts the sum back
        /// to a level, keyed by the band's centre frequency.
        /// </summary>
        private static Spectrum Get500HzSpectrumFrom100HzSpectrum(Spectrum input100HzCurve)
        {
            // Band i runs from bandLowFreqs[i] inclusive to bandHighFreqs[i] exclusive. Adjacent
            // bands share edges, so no point is counted twice.
            int[] bandLowFreqs =
                new[]
                    {
                        50,
                        250,
                        750,
                        1250,
                        1750,
                        2250,
                        2750,
                        3250,
                        3750,
                        4250,
                        4750,
                        5250,
                        5750,
                        6250,
                        6750,
                        7250
                    };
            int[] bandHighFreqs =
                new[]
                    {
                        250,
                        750,
                        1250,
                        1750,
                        2250,
                        2750,
                        3250,
                        3750,
                        4250,
                        4750,
                        5250,
                        5750,
                        6250,
                        6750,
                        7250,
                        7750
                    };
            int[] centerFreqs =
                new[]
                    {
                        200,
                        500,
                        1000,
                        1500,
                        2000,
                        2500,
                        3000,
                        3500,
                        4000,
                        4500,
                        5000,
                        5500,
                        6000,
                        6500,
                        7000,
                        7500
                    };

            var spectrumBandsToUse = new System.Collections.Generic.Dictionary<int, double>();

            for (var freqIndex = 0; freqIndex < bandLowFreqs.Length; freqIndex++)
            {
                // Levels become power as 10^(L/10) before summing, so two points at 60 give about
                // 63.0. A band with no points sums to zero, and Log10 of zero gives negative
                // infinity.
                var value = input100HzCurve.Frequencies.Where(frequency => frequency >= bandLowFreqs[freqIndex] && frequency < bandHighFreqs[freqIndex])
                    .Select(frequency => Math.Pow(10, input100HzCurve[frequency] / 10)).Sum();

                // Doubling the first band's power adds about 3.01 to its level.
                double desiredBandEqualizing = (freqIndex == 0) ? 2 : 1;
                spectrumBandsToUse.Add(centerFreqs[freqIndex], (10 * Math.Log10(value * desiredBandEqualizing)));
            }

            // Values and Keys come from the same dictionary, so each level stays paired with its
            // centre frequency.
            return new Spectrum(spectrumBandsToUse.Values, new SpectrumDefinition(spectrumBandsToUse.Keys));
        }
    }
}
