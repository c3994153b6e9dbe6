/*
 * Wraps a set of NalNonLinear2 calls that each return an int status, and turns any nonzero status
 * into an InvalidOperationException carrying that code. Initialize pushes patient-wide settings
 * through a fixed sequence of setter and calculation calls. In that sequence, crossover
 * frequencies feed the center-frequency step, which feeds the compression-ratio step. The target
 * methods take no patient data, so they depend on whatever the gender, age and other setters last
 * left in place. Each target method prefills its output with -32767 and keeps only the slots that
 * were overwritten with usable values. It then interpolates the kept values back onto the full
 * third-octave grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl2
{
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Services for using the .net wrapper for Nal-Nl2 dll
    /// </summary>
    public class NalNl2Service : INalNl2Service
    {
        /// <summary>
        /// Backing field for a lazily built definition of nine frequencies from 125 to 8000 Hz,
        /// created on first access through ThreadSafe.LazyInit.
        /// </summary>
        private SpectrumDefinition _nl2SpectrumDefintion;
        public SpectrumDefinition NalNl2SpectrumDefintion => ThreadSafe.LazyInit(ref _nl2SpectrumDefintion, () => new SpectrumDefinition(new[] { 125, 250, 500, 1000, 2000, 3150, 4000, 6000, 8000 }));

        /// <summary>
        /// Gets the Real Ear to Coupler Difference (RECD).
        /// </summary>
        /// <param name="birthDate"></param>
        /// <param name="gender"></param>
        /// <returns>A spectrum containing the RECD values</returns>
        public Spectrum GetRealEarCouplerDifference(DateTime birthDate, Gender gender)
        {
            // The RECD call takes no gender argument, so gender reaches it only through this
            // setter, which must stay before the call.
            NalNonLinear2.SetGender((int)gender);
            // The call fills this array with one value per third-octave frequency, so the returned
            // spectrum's values and its definition always have the same count.
            var recd = new double[NalNonLinear.NalThirdOctaveFrequencies.Length];
            var status = NalNonLinear2.GetRECDt_indiv_NL2(
                recd,                                                            // RECD array
                0,
                NalNonLinear.GetNalBirthDate(birthDate),                         // Date of birth
                2,
                5,
                4,
                0,
                0,
                0
                );

            // A nonzero status aborts the method, so a partly filled RECD array is never returned.
            if (status != 0)
            {
                throw new InvalidOperationException($"Nal non linear {nameof(NalNonLinear2.GetRECDt_indiv_NL2)} call failed :{status}");
            }

            return new Spectrum(recd, new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies));
        }

        /// <summary>
        /// Generates a spectrum of natural ear resonance as measured with a REM (Real Ear Measurement)
        /// </summary>
        /// <param name="birthDate"></param>
        /// <param name="gender"></param>
        /// <returns>Spectrum containing the real ear unaided response</returns>
        public Spectrum GetRealEarUnaidedResponse(DateTime birthDate, Gender gender)
        {

            var reur = new double[NalNonLinear.NalThirdOctaveFrequencies.Length];
            // Gender is set before the REUR call for the same reason as in
            // GetRealEarCouplerDifference, because the call has no gender parameter.
            NalNonLinear2.SetGender((int)gender);
            int status = NalNonLinear2.GetREURindiv(
                reur,                                                                   // Unaided Response array
                0,
                NalNonLinear.GetNalBirthDate(birthDate),                                // Date of birth
                0,
                0
                );

            if (status != 0)
            {
                throw new InvalidOperationException($"Nal non linear {nameof(NalNonLinear2.GetREURindiv)} call failed :{status}");
            }

            return new Spectrum(reur, new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies));
        }

        /// <summary>
        /// Initializes the service
        /// </summary>
        /// <param name="patientData"></param>
        /// <param name="airThresholds"></param>
        /// <param name="boneThresholds"></param>
        public void Initialize(
            IPatientData patientData,
            Spectrum airThresholds,
            Spectrum boneThresholds)
        {
            // Per-frequency arrays use the third-octave count. The crossover and center arrays
            // hold one element, matching the channel count of 1 passed to the calls that fill
            // them.
            var thirdOctaveFrequencyCount = NalNonLinear.NalThirdOctaveFrequencies.Length;
            var crossOverFrequencies = new double[1];
            var centerFrequencies = new int[1];
            var insertionGain = new int[thirdOctaveFrequencyCount];
            var compressionThresholds = new double[thirdOctaveFrequencyCount];
            // Every slot of the output option array is 1, so each frequency gets the same option
            // value.
            var outputCubeOption = Enumerable.Repeat(1, thirdOctaveFrequencyCount).ToArray();
            var compressionRatios = new double[thirdOctaveFrequencyCount];
            var defaultEar = new double[thirdOctaveFrequencyCount];

            // These locals are shared by SetREURindiv, CompressionThreshold_NL2 and
            // CompressionRatio_NL2, so all three calls see the same hearing-aid type and vent
            // setting.
            int tonalLanguage = 0;
            int hearingAidType = 0;
            int vent = 1;

            // DATE OF BIRTH
            int dob = NalNonLinear.GetNalBirthDate(patientData.Birthdate);
            // The default ear array is all zeros when it is passed in.
            var status = NalNonLinear2.SetREURindiv(
                defaultEar,
                0,
                dob,
                hearingAidType,
                vent
                );
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.SetREURindiv)} call failed :{status}");
            }

            // A fresh all-zero array sized to the third-octave count is passed here.
            status = NalNonLinear2.SetREDDindiv(
                new double[thirdOctaveFrequencyCount],
                0
                );
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.SetREDDindiv)} call failed :{status}");
            }

            // A fixed array of 19 ones is passed here, and its length does not depend on the
            // frequency arrays above.
            status = NalNonLinear2.setBWC(1, Enumerable.Repeat(1.0, 19).ToArray());
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.setBWC)} call failed :{status}");
            }

            // THRESHOLDS
            var nl2Definition = new SpectrumDefinition(NalNonLinear.NalFrequencies);
            // Thresholds are resampled by interpolation onto the NalFrequencies grid, so callers
            // may supply spectra on any frequency set.
            var airThresholdData = airThresholds.AdaptWithInterpolation(nl2Definition).ValuesList.ToArray();

            // When bone thresholds are null, the same air threshold array is passed in the bone
            // position.
            var boneThresholdData = boneThresholds?.AdaptWithInterpolation(nl2Definition).ValuesList.ToArray() ??
                                    airThresholdData;

            // CROSSOVER FREQ
            status = NalNonLinear2.CrossOverFrequencies_NL2(crossOverFrequencies, 1, airThresholdData, boneThresholdData,
                insertionGain);
            // The crossover result written into crossOverFrequencies is the input to
            // CenterFrequencies next, so the two calls cannot be reordered.
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.CrossOverFrequencies_NL2)} call failed :{status}");
            }

            // CENTRE FREQUENCIES
            status = NalNonLinear2.CenterFrequencies(centerFrequencies, crossOverFrequencies, 1);
            // centerFrequencies, filled here, is read by CompressionRatio_NL2 below.
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.CenterFrequencies)} call failed :{status}");
            }

            // THRESHOLD COMPRESSION
            status = NalNonLinear2.CompressionThreshold_NL2(
                compressionThresholds,
                0,
                0,
                50,
                0,
                hearingAidType,
                vent,
                outputCubeOption);

            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.CompressionThreshold_NL2)} call failed :{status}");
            }


            // COMPRESSION RATIO
            status = NalNonLinear2.CompressionRatio_NL2(
                compressionRatios,
                1,
                centerFrequencies,
                airThresholdData,
                boneThresholdData,
                hearingAidType,
                vent,
                0,
                new double[thirdOctaveFrequencyCount],
                0);

            // A failure here throws before the gender, language, experience, speed and age setters
            // below run, and the statuses of those setters are not checked.
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.CompressionRatio_NL2)} call failed :{status}");
            }

            // SET GENDER
            NalNonLinear2.SetGender((int)patientData.Gender);

            // SET LANG
            NalNonLinear2.SetTonalLanguage(tonalLanguage);

            // SET EXPERIENCE = 0
            NalNonLinear2.SetExperience(0);

            // SET COMP SPEED
            NalNonLinear2.SetCompSpeed(1);

            // SET AGE
            NalNonLinear2.SetAdultChild(0, dob);

        }

        /// <summary>
        /// GetSpeechInsertionGainTarget
        /// </summary>
        /// <param name="thisAirConductionThresholds"></param>
        /// <param name="thisBoneConductionThresholds"></param>
        /// <param name="otherAirConductionThresholds"></param>
        /// <param name="inputLevel"></param>
        /// <param name="useNativeBinauralCorrection"></param>
        /// <returns></returns>
        public Spectrum GetSpeechInsertionGainTarget(
            Spectrum thisAirConductionThresholds,
            Spectrum thisBoneConductionThresholds,
            Spectrum otherAirConductionThresholds,
            int inputLevel,
            bool useNativeBinauralCorrection)
        {
            // Prefilling with -32767 means any slot the call leaves untouched stays equal to this
            // value and is dropped by the filter below.
            int invalidValue = -32767;
            var ig = Enumerable.Repeat((double)invalidValue, NalNonLinear.NalThirdOctaveFrequencies.Length).ToArray();

            // Unlike Initialize, no thresholds here are resampled onto NalFrequencies and a null
            // bone spectrum is not replaced. The values go in on whatever grid the caller's
            // spectra use.
            var otherAirConductionThresholdData = otherAirConductionThresholds.ValuesList.ToArray();

            // The boolean is passed as 1 or 0 because the call takes an int flag.
            var status = NalNonLinear2.RealEarInsertionGain_NL2(
                ig,
                thisAirConductionThresholds.ValuesList.ToArray(),
                thisBoneConductionThresholds.ValuesList.ToArray(),
                inputLevel,
                0,
                1,
                0,
                1,
                otherAirConductionThresholdData,
                useNativeBinauralCorrection ? 1 : 0
            );

            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.RealEarInsertionGain_NL2)} call failed :{status}");
            }

            // Keys come from distinct third-octave frequencies, one per index, so Add never meets
            // a duplicate.
            var filteredData = new Dictionary<int, double>();

            for (int i = 0; i < NalNonLinear.NalThirdOctaveFrequencies.Length; i++)
            {
                // The (int) cast truncates, so -32767.4 also counts as the sentinel. Example: if
                // slot 0 holds -32767, slot 1 holds 12.5 and slot 2 holds -999, only slot 1 is
                // kept, because -999 fails the above -998 check.
                if ((int)ig[i] != invalidValue && IsValidLevel(ig[i]))
                {
                    filteredData.Add(NalNonLinear.NalThirdOctaveFrequencies[i], ig[i]);
                }
            }
            // Interpolation onto the full third-octave grid fills in values for the frequencies
            // that were dropped.
            return new Spectrum(filteredData.Values, new SpectrumDefinition(filteredData.Keys))
                .AdaptWithInterpolation(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies));
        }

        /// <summary>
        /// Same flow as GetSpeechInsertionGainTarget (sentinel prefill, status check, filtering and
        /// interpolation back to the third-octave grid), but it calls
        /// RealEarInsertionGain_NL2_Zenrovio.
        /// </summary>
        public Spectrum GetSpeechInsertionGainTargetZenrovio(
            Spectrum thisAirConductionThresholds,
            Spectrum thisBoneConductionThresholds,
            Spectrum otherAirConductionThresholds,
            int inputLevel,
            bool useNativeBinauralCorrection)
        {
            int invalidValue = -32767;
            var ig = Enumerable.Repeat((double)invalidValue, NalNonLinear.NalThirdOctaveFrequencies.Length).ToArray();

            var otherAirConductionThresholdData = otherAirConductionThresholds.ValuesList.ToArray();

            var status = NalNonLinear2.RealEarInsertionGain_NL2_Zenrovio(
                ig,
                thisAirConductionThresholds.ValuesList.ToArray(),
                thisBoneConductionThresholds.ValuesList.ToArray(),
                inputLevel,
                0,
                1,
                0,
                1,
                otherAirConductionThresholdData,
                useNativeBinauralCorrection ? 1 : 0
            );

            if (status != 0)
            {
                // The message names RealEarInsertionGain_NL2 even though the call above is the
                // Zenrovio variant.
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.RealEarInsertionGain_NL2)} call failed :{status}");
            }

            // Local alias for the frequency array, used for both the loop bound and the keys.
            int[] frequencies = NalNonLinear.NalThirdOctaveFrequencies;

            var filteredData = new Dictionary<int, double>();

            for (int i = 0; i < frequencies.Length; i++)
            {
                if ((int)ig[i] != invalidValue && IsValidLevel(ig[i]))
                {
                    filteredData.Add(frequencies[i], ig[i]);
                }
            }
            return new Spectrum(filteredData.Values, new SpectrumDefinition(filteredData.Keys))
                .AdaptWithInterpolation(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies));
        }

        /// <summary>
        /// Valid insertion gain levels are above -998
        /// </summary>
        private static bool IsValidLevel(double level) => level > -998;


        /// <summary>
        /// GetMaximumPossibleOutputTarget
        /// </summary>
        /// <param name="airConductionThresholds"></param>
        /// <param name="boneConductionThresholds"></param>
        /// <returns></returns>
        public Spectrum GetMaximumPossibleOutputTarget(Spectrum airConductionThresholds, Spectrum boneConductionThresholds)
        {
            // The flag value 1 is passed unchanged to getMPO_NL2.
            int mpoFlag = 1;

            var nl2Definition = new SpectrumDefinition(NalNonLinear.NalFrequencies);
            // Thresholds are resampled onto NalFrequencies, the same way Initialize does it.
            var airConductionData = airConductionThresholds.AdaptWithInterpolation(nl2Definition).ValuesList.ToArray();

            // With no bone thresholds the air thresholds are reused, as in Initialize.
            var boneConductionData = boneConductionThresholds?.AdaptWithInterpolation(nl2Definition).ValuesList.ToArray() ??
                                     airConductionData;

            int invalidValue = -32767;
            // The output is prefilled with the sentinel so untouched slots can be detected after
            // the call.
            var mpo = Enumerable.Repeat((double)invalidValue, NalNonLinear.NalThirdOctaveFrequencies.Length).ToArray();

            var status = NalNonLinear2.getMPO_NL2(
                mpo,
                0,
                airConductionData,
                boneConductionData,
                mpoFlag,
                1);
            if (status != 0)
            {
                throw new InvalidOperationException($"{nameof(NalNonLinear2)}.{nameof(NalNonLinear2.getMPO_NL2)} call failed :{status}");
            }

            var filteredData = new Dictionary<int, double>();
            for (int i = 0; i < NalNonLinear.NalThirdOctaveFrequencies.Length; i++)
            {
                // Only the -32767 sentinel is filtered here, with no IsValidLevel check. A slot
                // holding -999 is therefore kept, whereas the insertion-gain methods would drop
                // it.
                if ((int)mpo[i] != invalidValue)
                {
                    filteredData.Add(NalNonLinear.NalThirdOctaveFrequencies[i], mpo[i]);
                }
            }

            // Only values that are not -32767 are kept, paired with their own frequencies, and
            // interpolation onto the full third-octave grid fills the skipped slots.
            return new Spectrum(filteredData.Values, new SpectrumDefinition(filteredData.Keys))
                .AdaptWithInterpolation(new SpectrumDefinition(NalNonLinear.NalThirdOctaveFrequencies));
        }
    }
}
