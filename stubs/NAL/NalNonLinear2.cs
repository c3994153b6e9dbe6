// Stand-in for the .NET wrapper of the native NAL-NL2 prescription library (outside code that can't be had and that no
// served package replaces). The settings that only pass through (unaided response, dial difference, bandwidth
// corrections, gender, tonal language, experience, compression speed, adult or child) are held and report success (0).
// The predicted real-ear data that every real-ear/coupler conversion reads answer by the plainest rule, not the library's
// data: GetRECDt_indiv_NL2 no real-ear to coupler difference (0 dB, the ear taken as the coupler) and GetREURindiv no
// unaided resonance (0 dB), on NalNonLinear.NalThirdOctaveFrequencies, status 0. Every call that would compute part of a
// prescription (crossover and centre frequencies, compression thresholds and ratios, insertion gains, MPO) throws
// NotSupportedException saying the library is not available.
using System;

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

        public static int CrossOverFrequencies_NL2(double[] crossOverFrequencies, int channels, double[] airConductionThresholds,
            double[] boneConductionThresholds, int[] insertionGain) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int CenterFrequencies(int[] centerFrequencies, double[] crossOverFrequencies, int channels) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int CompressionThreshold_NL2(double[] compressionThresholds, int arg2, int arg3, int arg4,
            int arg5, int hearingAidType, int vent, int[] outputOption) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int CompressionRatio_NL2(double[] compressionRatios, int channels, int[] centerFrequencies, double[] airConductionThresholds,
            double[] boneConductionThresholds, int hearingAidType, int vent, int arg8, double[] arg9, int arg10) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int RealEarInsertionGain_NL2(double[] insertionGain, double[] airConductionThresholds, double[] boneConductionThresholds,
            int inputLevel, int arg5, int arg6, int arg7, int arg8, double[] otherAirConductionThresholds, int binauralCorrection) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int RealEarInsertionGain_NL2_Zenrovio(double[] insertionGain, double[] airConductionThresholds, double[] boneConductionThresholds,
            int inputLevel, int arg5, int arg6, int arg7, int arg8, double[] otherAirConductionThresholds, int binauralCorrection) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);

        public static int getMPO_NL2(double[] maximumPowerOutput, int arg2, double[] airConductionThresholds, double[] boneConductionThresholds,
            int mpoFlag, int arg6) =>
            throw new NotSupportedException(NalNonLinear.NotAvailable);
    }
}
