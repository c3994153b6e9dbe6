/*
 * Wraps the static NalNonLinear routines to produce NAL-NL1 targets as spectra. Initialize passes
 * NalNonLinear zeroed REUG and REDD arrays, the patient's birth date, a real-ear coupler
 * difference from the acoustic view conversion service, and band-width corrections.
 * NalNonLinearNativeTarget calls Initialize before requesting any target. Both target methods
 * convert threshold spectra to integer arrays, call NalNonLinear, drop entries marked invalid and
 * key the rest by third-octave frequency. Insertion gain is always interpolated back onto the full
 * third-octave grid, the speech-o-gram only when the constructor flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NativeNalNl1FittingFormula : INativeNalNl1FittingFormula
    {
        private readonly bool _adaptToNalNativeSpectrumDefinition;

        public NativeNalNl1FittingFormula(bool adaptToNalNativeSpectrumDefinition)
        {
            _adaptToNalNativeSpectrumDefinition = adaptToNalNativeSpectrumDefinition;
        }

        public void Initialize(IPatientData patientData, IAcousticViewConversionService acousticViewConversionService)
        {
            NalNonLinear.SetREUG(new double[NalNonLinear.NalThirdOctaveFrequencies.Length], 1, NalNonLinear.GetNalBirthDate(patientData.Birthdate), 0, 0);
            NalNonLinear.SetREDD(new double[NalNonLinear.NalThirdOctaveFrequencies.Length]);
            // The RECD is requested at exactly the third-octave frequencies, the same length as
            // the zeroed REUG and REDD arrays above.
            NalNonLinear.SetRECD(acousticViewConversionService.GetRealEarCouplerDifferenceForHearingAid(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies), FittingFormulaName.NalNonlinear).ValuesList.ToArray());

            double[] bandWidthCorrections = {1, 1, 1, 1, 1, 1, 1, 1, 1 , 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            const int newCorrectionSize = 52;
            NalNonLinear.SetBandWidthCorrections(1, bandWidthCorrections, newCorrectionSize); // set the band width corrections.
        }

        public Spectrum GetSpeechInsertionGainTarget(Spectrum thisAirConductionThresholds, Spectrum otherAirConductionThresholds, int inputLevel)
        {
            const int invalidNlDataValue = -32767;
            // Every entry starts at the -32767 marker, so any entry the call does not set is
            // dropped below, along with entries it marks invalid.
            var speechGain = Enumerable.Repeat((double)invalidNlDataValue, NalNonLinear.NalThirdOctaveFrequencies.Length).ToArray();
            // The cast truncates toward zero, so 42.7 becomes 42 and -3.5 becomes -3. Values are
            // passed by position, in the order of the spectrum's definition.
            var audiometricThresholdAtAidFrequenciesThisSide = thisAirConductionThresholds.ValuesList.Select(x => (int)x).ToArray();
            var audiometricThresholdAtAidFrequenciesOtherSide = otherAirConductionThresholds.ValuesList.Select(x => (int)x).ToArray();

            NalNonLinear.RealEarInsertionGain(speechGain, audiometricThresholdAtAidFrequenciesThisSide, audiometricThresholdAtAidFrequenciesThisSide, inputLevel, 0, 1,
                0, 0, audiometricThresholdAtAidFrequenciesOtherSide, 0);

            var invalidDataValue = NalNonLinear.InvalidNalDataValue;

            var dictionary = new Dictionary<int, double>();
            for (int i = 0; i < NalNonLinear.NalThirdOctaveFrequencies.Length; i++)
            {
                if ((int) speechGain[i] != invalidNlDataValue && (int) speechGain[i] != invalidDataValue)
                {
                    dictionary.Add(NalNonLinear.NalThirdOctaveFrequencies[i], speechGain[i]);
                }
            }

            // Removed bands are refilled onto the full third-octave definition using linear
            // interpolation, with HorizontalExtension beyond the valid range.
            return new Spectrum(dictionary.Values, new SpectrumDefinition(dictionary.Keys)).AdaptWithInterpolation(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies), InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
        }

        public Spectrum GetSpeechOGramTarget(Spectrum airConductionThresholds, int inputLevel)
        {
            // Frequencies missing from the spectrum keep InvalidNalDataValue, so NalNonLinear
            // receives one slot per NAL audiometric frequency.
            var audiometricThresholdsAtAidFrequencies = Enumerable.Repeat(NalNonLinear.InvalidNalDataValue, NalNonLinear.NalFrequencies.Length).ToArray();

            for (int i = 0; i < NalNonLinear.NalFrequencies.Length; i++)
            {
                if (airConductionThresholds.ContainsKey(NalNonLinear.NalFrequencies[i]))
                {
                    // Convert.ToInt32 rounds to nearest with ties to even, so 42.5 gives 42 and
                    // 43.5 gives 44, unlike the truncating cast in GetSpeechInsertionGainTarget.
                    audiometricThresholdsAtAidFrequencies[i] = Convert.ToInt32(airConductionThresholds[NalNonLinear.NalFrequencies[i]]);
                }
            }

            // This is the same array object, so both threshold arguments of GetSpeech_O_Gram
            // receive identical data.
            int[] audiometricThresholdAtAidFrequenciesThisSide = audiometricThresholdsAtAidFrequencies;
            
            double[] data = NalNonLinear.GetSpeech_O_Gram(audiometricThresholdsAtAidFrequencies, audiometricThresholdAtAidFrequenciesThisSide, inputLevel, 0, 0); // NL1 Speech O Gram for T3 frequencies

            var dictionary = new Dictionary<int, double>();

            // Remove invalid values
            for (int i = 0; i < NalNonLinear.NalThirdOctaveFrequencies.Length; i++)
            {
                // Omitting invalid bands can leave gaps in the spectrum unless the adapt flag
                // fills them below.
                if ((int) data[i] != NalNonLinear.InvalidNalDataValue)
                {
                    dictionary.Add(NalNonLinear.NalThirdOctaveFrequencies[i], data[i]);
                }
            }

            var spectrum = new Spectrum(dictionary.Values, new SpectrumDefinition(dictionary.Keys));

            if (_adaptToNalNativeSpectrumDefinition)
            {
                spectrum = spectrum.AdaptWithInterpolation(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies), InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            }

            return spectrum;
        }

        /// <summary>
        /// The definition is built from NalNonLinear.NalFrequencies on first access and cached in
        /// the backing field below. NalNonLinearNativeTarget interpolates thresholds onto it.
        /// </summary>
        public SpectrumDefinition NalNl1AudiometricSpectrumDefinition => ThreadSafe.LazyInit(ref _nalNl1AudiometricSpectrumDefinition, () => new SpectrumDefinition(NalNonLinear.NalFrequencies));

        private SpectrumDefinition _nalNl1AudiometricSpectrumDefinition;
    }
}
