// Stand-in for the .NET wrapper of the native NAL-NL1 prescription library (outside code that can't be had and that no
// served package replaces). It lets the NAL target-generation code compile and run up to the library: the settings that
// only pass through (real-ear unaided gain, dial difference, coupler difference, bandwidth corrections) are held, and
// everything that is the library's own data or would compute a prescription (its frequency sets, its invalid-data marker,
// its birth-date encoding, insertion gains, speech-o-gram) throws NotSupportedException saying the library is not
// available. No file gives the library's frequency tables or formulas, so none are made up here.
using System;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
    public static class NalNonLinear
    {
        internal const string NotAvailable = "The native NAL-NL1/NAL-NL2 library is not available here: no NAL prescription can be computed.";

        private static double[] _realEarUnaidedGain;
        private static double[] _realEarDialDifference;
        private static double[] _realEarCouplerDifference;
        private static double[] _bandWidthCorrections;

        public static int[] NalFrequencies => throw new NotSupportedException(NotAvailable);

        public static int[] NalThirdOctaveFrequencies => throw new NotSupportedException(NotAvailable);

        public static int InvalidNalDataValue => throw new NotSupportedException(NotAvailable);

        public static int GetNalBirthDate(DateTime birthDate) => throw new NotSupportedException(NotAvailable);

        public static void SetREUG(double[] realEarUnaidedGain, int arg2, int birthDate, int arg4, int arg5) =>
            _realEarUnaidedGain = realEarUnaidedGain;

        public static void SetREDD(double[] realEarDialDifference) => _realEarDialDifference = realEarDialDifference;

        public static void SetRECD(double[] realEarCouplerDifference) => _realEarCouplerDifference = realEarCouplerDifference;

        public static void SetBandWidthCorrections(int arg1, double[] bandWidthCorrections, int size) =>
            _bandWidthCorrections = bandWidthCorrections;

        public static void RealEarInsertionGain(double[] gain, int[] airConductionThresholds, int[] boneConductionThresholds, int inputLevel,
            int arg5, int arg6, int arg7, int arg8, int[] otherAirConductionThresholds, int arg10) =>
            throw new NotSupportedException(NotAvailable);

        public static double[] GetSpeech_O_Gram(int[] airConductionThresholds, int[] thisSideAirConductionThresholds, int inputLevel, int arg4, int arg5) =>
            throw new NotSupportedException(NotAvailable);
    }
}
