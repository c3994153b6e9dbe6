/*
 * Turns a patient's air- and optional bone-conduction thresholds for both ears into per-level gain
 * spectra using the NALNL3 library. GenerateSpeechInsertionGainTargets checks its inputs, builds
 * the user, level parameters and both ears' thresholds through CreateAudiometricThresholds, and
 * calls NL3.GenerateRealEarTargets. It then reshapes the returned gain matrix into a dictionary
 * keyed by input level.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using NALNL3;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl3
{
    public class NalNl3Service : INalNl3Service
    {
        public IReadOnlyDictionary<int, Spectrum> GenerateSpeechInsertionGainTargets(IReadOnlyList<int> levels,
            IPatientData patientData, Spectrum thisAirConductionThresholds, Spectrum otherAirConductionThresholds,
            Spectrum thisBoneConductionThresholds = null, Spectrum otherBoneConductionThresholds = null)
        {
            levels.ThrowIfNullOrEmpty(nameof(levels));
            patientData.ThrowIfNull(nameof(patientData));
            // Bone thresholds are not checked, because null means that ear is described by air
            // conduction only.
            thisAirConductionThresholds.ThrowIfNullOrEmpty(nameof(thisAirConductionThresholds));
            otherAirConductionThresholds.ThrowIfNullOrEmpty(nameof(otherAirConductionThresholds));

            var converted = levels.Select(x => (double)x).ToArray();
            // Experience and language are fixed here rather than taken from the patient data.
            var user = new User(patientData.Birthdate, patientData.Gender, Experience.Unknown, Language.English);
            var trgtParams = new TargetParameters(converted);

            var thisMeasures = CreateAudiometricThresholds(thisAirConductionThresholds, thisBoneConductionThresholds);
            var otherMeasures = CreateAudiometricThresholds(otherAirConductionThresholds, otherBoneConductionThresholds);
            var measures = new AudiometricMeasures(thisMeasures, otherMeasures);
            // The hearing aid sits in the first slot, matching "this" ear's thresholds being
            // passed first to AudiometricMeasures.
            var devices = new Devices(new NALNL3.HearingAid(), new NoDevice());
            var targetsResult = NL3.GenerateRealEarTargets(user, trgtParams, measures, devices);

            // Only the left-side targets are read, so results for the other side are dropped.
            var targets = targetsResult.RealEarTargetsLeft;

            var result = new Dictionary<int, Spectrum>();
            Array gains = targets.REIGValues;
            // Row i is paired with the i-th requested level, so levels {50, 65, 80} expect three
            // rows. A duplicate level makes Add throw ArgumentException.
            for (var i = 0; i < gains.GetLength(0); i++)
            {
                var level = (int)converted[i];
                var pointValues = new double[gains.GetLength(1)];
                for (var j = 0; j < pointValues.Length; j++)
                {
                    pointValues[j] = (double)gains.GetValue(i, j);
                }

                // Library frequencies are truncated to int to key the spectrum points.
                var pointDefinition = SpectrumDefinition.Create(targets.Frequencies.Select(x => (int)x));
                result.Add(level, new Spectrum(pointValues, pointDefinition));
            }

            return result;
        }

        private AudiometricThresholds CreateAudiometricThresholds(Spectrum airConductionThresholds,
            Spectrum boneConductionThresholds = null)
        {
            var airSpectrum = airConductionThresholds.Values.ToArray();
            double[] airFrequencies = airConductionThresholds.Frequencies.Select(x => (double)x).ToArray();
            // Bone data is passed on only when supplied, giving either the four-argument or the
            // air-only constructor.
            if (boneConductionThresholds != null)
            {
                var boneSpectrum = boneConductionThresholds.Values.ToArray();
                double[] boneFrequencies = boneConductionThresholds.Frequencies.Select(x => (double)x).ToArray();
                return new AudiometricThresholds(airFrequencies, airSpectrum, boneFrequencies, boneSpectrum);
            }

            return new AudiometricThresholds(airFrequencies, airSpectrum);
        }
    }
}
