/*
 * Converts levels between hearing loss and sound pressure level for insert earphones, using one
 * fixed offset table over 23 frequencies. Both directions interpolate that table at the requested
 * frequency on a logarithmic frequency axis, then add or subtract the offset. Converting one way
 * and back at the same frequency therefore returns the starting level.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class HearingLossToSoundPressureLevelConverter
    {
        private static Spectrum _hearingLossToSoundPressureLevel;

        public static Spectrum HearingLossToSoundPressureLevelForInsertEarphones
        {
            get
            {
                // The table is built on first access and kept in the static field for later calls.
                return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _hearingLossToSoundPressureLevel, (() =>
                    new Spectrum(
                        new[]
                        {
                            26.5, 22.0, 19.5, 14.5, 15.0, 10.5, 6.0, 4.5, 2.0, 1.5, 0.0, 1.0, 0.0, 1.5, 2.5, 4.5, 2.5,
                            2.5, 0.0, 1.5, -2.5, -2.0, -3.5
                        },
                        new SpectrumDefinition(new[] { 125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600,
                            2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000 }))));
            }
        }

        public static double FromHearingLossToSoundPressureLevelForInsertEarphones(int frequency,
            double hearingLossLevel)
        {
            // A frequency between table points, such as 1100 Hz, gets an offset interpolated over
            // log frequency from its neighbours. Example: an interpolated offset of 2.5 turns 40
            // dB HL into 42.5 dB SPL, and the reverse method turns 42.5 back into 40.
            Tone offset = HearingLossToSoundPressureLevelForInsertEarphones.InterpolateForFrequency(frequency,
                InterpolationAlgorithm.LogX);
            return hearingLossLevel + offset.Level;
        }

        public static double FromSoundPressureLevelForInsertEarphonesToHearingLoss(int frequency,
            double splLevel)
        {
            Tone offset = HearingLossToSoundPressureLevelForInsertEarphones.InterpolateForFrequency(frequency,
                InterpolationAlgorithm.LogX);
            return splLevel - offset.Level;
        }
    }
}
