// Stand-in for the .NET wrapper of the native NAL-NL2 prescription library (outside code that can't be had and that no
// served package replaces). The settings that only pass through (unaided response, dial difference, bandwidth
// corrections, gender, tonal language, experience, compression speed, adult or child) are held and report success (0).
// The calls on the path of a fitting's targets answer by the plainest rule, not the library's formula or data, on
// NalNonLinear's frequency sets, status 0:
// - GetRECDt_indiv_NL2 no real-ear to coupler difference (0 dB, the ear taken as the coupler), GetREURindiv no unaided
//   resonance (0 dB), on NalNonLinear.NalThirdOctaveFrequencies;
// - CrossOverFrequencies_NL2: the channels split NalThirdOctaveFrequencies' range (125 to 8000 Hz) into equal parts on a
//   log scale (no crossover for one channel); CenterFrequencies: each channel's geometric middle (1000 Hz for one);
// - CompressionThreshold_NL2 0 dB and CompressionRatio_NL2 1 in every slot: linear, as the gain below is the same at
//   every input level (with ratio 1 the threshold changes nothing);
// - RealEarInsertionGain_NL2: the 2cc-coupler dB SPL its callers read, the input level in every band (the program's
//   native-target stimulus) plus NAL-NL1's half-gain insertion gain (NalNonLinear.HalfLoss).
// The Zenrovio insertion gain and the maximum output (MPO) throw NotSupportedException saying the library is not available.
using System;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
    public static class NalNonLinear2
    {
        private static double[] _realEarUnaidedResponse;
        private static double[] _realEarDialDifference;
        private static double[] _bandWidthCorrections;
        private static int _gender;
        private static int _tonalLanguage;
        private static int _experience;
        private static int _compressionSpeed;
        private static int _adultChild;

        public static int SetREURindiv(double[] realEarUnaidedResponse, int arg2, int birthDate, int hearingAidType, int vent)
        {
            _realEarUnaidedResponse = realEarUnaidedResponse;
            return 0;
        }

        public static int SetREDDindiv(double[] realEarDialDifference, int arg2)
        {
            _realEarDialDifference = realEarDialDifference;
            return 0;
        }

        public static int setBWC(int arg1, double[] bandWidthCorrections)
        {
            _bandWidthCorrections = bandWidthCorrections;
            return 0;
        }

        public static void SetGender(int gender) => _gender = gender;

        public static void SetTonalLanguage(int tonalLanguage) => _tonalLanguage = tonalLanguage;

        public static void SetExperience(int experience) => _experience = experience;

        public static void SetCompSpeed(int compressionSpeed) => _compressionSpeed = compressionSpeed;

        public static void SetAdultChild(int adultChild, int birthDate) => _adultChild = adultChild;

        public static int GetRECDt_indiv_NL2(double[] realEarCouplerDifference, int arg2, int birthDate, int arg4, int arg5,
            int arg6, int arg7, int arg8, int arg9)
        {
            Array.Clear(realEarCouplerDifference, 0, NalNonLinear.NalThirdOctaveFrequencies.Length);
            return 0;
        }

        public static int GetREURindiv(double[] realEarUnaidedResponse, int arg2, int birthDate, int arg4, int arg5)
        {
            Array.Clear(realEarUnaidedResponse, 0, NalNonLinear.NalThirdOctaveFrequencies.Length);
            return 0;
        }

        private static double Lowest => NalNonLinear.NalThirdOctaveFrequencies[0];

        private static double Highest => NalNonLinear.NalThirdOctaveFrequencies[^1];

        public static int CrossOverFrequencies_NL2(double[] crossOverFrequencies, int channels, double[] airConductionThresholds,
            double[] boneConductionThresholds, int[] insertionGain)
        {
            for (var i = 1; i < channels; i++)
            {
                crossOverFrequencies[i - 1] = Lowest * Math.Pow(Highest / Lowest, (double)i / channels);
            }
            return 0;
        }

        public static int CenterFrequencies(int[] centerFrequencies, double[] crossOverFrequencies, int channels)
        {
            for (var i = 0; i < channels; i++)
            {
                centerFrequencies[i] = (int)Math.Round(Math.Sqrt((i == 0 ? Lowest : crossOverFrequencies[i - 1]) *
                                                                 (i == channels - 1 ? Highest : crossOverFrequencies[i])));
            }
            return 0;
        }

        public static int CompressionThreshold_NL2(double[] compressionThresholds, int arg2, int arg3, int arg4,
            int arg5, int hearingAidType, int vent, int[] outputOption)
        {
            Array.Fill(compressionThresholds, 0.0);
            return 0;
        }

        public static int CompressionRatio_NL2(double[] compressionRatios, int channels, int[] centerFrequencies, double[] airConductionThresholds,
            double[] boneConductionThresholds, int hearingAidType, int vent, int arg8, double[] arg9, int arg10)
        {
            Array.Fill(compressionRatios, 1.0);
            return 0;
        }

        public static int RealEarInsertionGain_NL2(double[] insertionGain, double[] airConductionThresholds, double[] boneConductionThresholds,
            int inputLevel, int arg5, int arg6, int arg7, int arg8, double[] otherAirConductionThresholds, int binauralCorrection)
        {
            NalNonLinear.HalfLoss(airConductionThresholds).Select(gain => inputLevel + gain).ToArray().CopyTo(insertionGain, 0);
            return 0;
        }

        public static int RealEarInsertionGain_NL2_Zenrovio(double[] insertionGain, double[] airConductionThresholds, double[] boneConductionThresholds,
            int inputLevel, int arg5, int arg6, int arg7, int arg8, double[] otherAirConductionThresholds, int binauralCorrection) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int getMPO_NL2(double[] maximumPowerOutput, int arg2, double[] airConductionThresholds, double[] boneConductionThresholds,
            int mpoFlag, int arg6) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);
    }
}
