// Stand-in for the .NET wrapper of the native NAL-NL1 prescription library (outside code that can't be had and that no
// served package replaces). It lets the NAL target-generation code run through the library: the settings that only pass
// through (real-ear unaided gain, dial difference, coupler difference, bandwidth corrections) are held, and the calls on the
// path of a fitting's targets answer by the plainest rule, not the library's formula:
// - NalFrequencies: the audiometric frequencies the program lists (SpectrumDefinition.Audiogram11, 125 to 8000 Hz);
// - NalThirdOctaveFrequencies: the program's third-octave bands (SpectrumDefinition.ThirdOctave) from 125 to 8000 Hz, the
//   19 bands of the 19 bandwidth corrections that both callers pass;
// - InvalidNalDataValue: -32767, the marker the callers fill their arrays with;
// - GetNalBirthDate: the date as the number yyyymmdd;
// - RealEarInsertionGain: half the hearing loss (the half-gain rule), the thresholds given at NalFrequencies interpolated
//   linearly onto the third-octave bands and held flat beyond them; points marked invalid are left out.
// The speech-o-gram, which would compute a prescription, throws NotSupportedException saying the library is not available.
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
    public static class NalNonLinear
    {
        internal const string NotAvailable = "The native NAL-NL1/NAL-NL2 library is not available here: no NAL prescription can be computed.";

        private static double[] _realEarUnaidedGain;
        private static double[] _realEarDialDifference;
        private static double[] _realEarCouplerDifference;
        private static double[] _bandWidthCorrections;

        public static int[] NalFrequencies { get; } = SpectrumDefinition.Audiogram11.Frequencies.ToArray();

        public static int[] NalThirdOctaveFrequencies { get; } =
            SpectrumDefinition.ThirdOctave.Frequencies.Where(f => f >= NalFrequencies[0] && f <= NalFrequencies[^1]).ToArray();

        public static int InvalidNalDataValue => -32767;

        public static int GetNalBirthDate(DateTime birthDate) => birthDate.Year * 10000 + birthDate.Month * 100 + birthDate.Day;

        public static void SetREUG(double[] realEarUnaidedGain, int arg2, int birthDate, int arg4, int arg5) =>
            _realEarUnaidedGain = realEarUnaidedGain;

        public static void SetREDD(double[] realEarDialDifference) => _realEarDialDifference = realEarDialDifference;

        public static void SetRECD(double[] realEarCouplerDifference) => _realEarCouplerDifference = realEarCouplerDifference;

        public static void SetBandWidthCorrections(int arg1, double[] bandWidthCorrections, int size) =>
            _bandWidthCorrections = bandWidthCorrections;

        public static void RealEarInsertionGain(double[] gain, int[] airConductionThresholds, int[] boneConductionThresholds, int inputLevel,
            int arg5, int arg6, int arg7, int arg8, int[] otherAirConductionThresholds, int arg10) =>
            HalfLoss(Array.ConvertAll(airConductionThresholds, threshold => (double)threshold)).CopyTo(gain, 0);

        /// <summary>The half-gain rule on NalThirdOctaveFrequencies (the NAL-NL2 stand-in's too).</summary>
        internal static double[] HalfLoss(double[] airConductionThresholds)
        {
            var measured = NalFrequencies.Select((frequency, i) => (frequency, i)).Where(p => airConductionThresholds[p.i] != InvalidNalDataValue).ToArray();
            return new Spectrum(measured.Select(p => airConductionThresholds[p.i] / 2.0), new SpectrumDefinition(measured.Select(p => p.frequency)))
                .AdaptWithInterpolation(new SpectrumDefinition(NalThirdOctaveFrequencies), InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension)
                .ValuesList.ToArray();
        }

        public static double[] GetSpeech_O_Gram(int[] airConductionThresholds, int[] thisSideAirConductionThresholds, int inputLevel, int arg4, int arg5) =>
            throw new NotSupportedException(NotAvailable);
    }
}
