/*
 * Converts between audiometer hearing level and insert-earphone sound pressure level using a
 * lazily built table of per-frequency offsets. SPL is the hearing level plus the offset, and the
 * reverse conversion subtracts it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public static class AudiometerHearingLossToSoundPressureLevelConverter
	{
		private static Spectrum _hearingLossToSoundPressureLevel;
		public static Spectrum HearingLossToSoundPressureLevelForInsertEarphones { get { return ThreadSafe.LazyInit(ref _hearingLossToSoundPressureLevel, () =>
																		 {
																			 return new Spectrum(new[]
																			  {
																				  28, 24.5, 21.5, 17.5, 15.5, 13, 9.5, 7.5, 6, 5.5, 5.5, 8.5, 9.5, 9.5, 11.5, 13.5, 13, 13, 15, 18.5, 16, 16, 15.5
																			  }, new SpectrumDefinition(new[]
																			  {
																				  125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000
																			  }));
																		 }); } }
		public static double FromHearingLossToSoundPressureLevelForInsertEarphones(int frequency, double hearingLossLevel)
		{
			// Frequencies between table entries are interpolated on a logarithmic frequency axis.
			// At 1000 Hz the table gives 5.5, so 40 dB HL becomes 45.5 dB SPL.
			var offsetTone = HearingLossToSoundPressureLevelForInsertEarphones.InterpolateForFrequency(frequency, InterpolationAlgorithm.LogX);
			return hearingLossLevel + offsetTone.Level;
		}

		public static double FromSoundPressureLevelForInsertEarphonesToHearingLoss(int frequency, double splLevel)
		{
			var offsetTone = HearingLossToSoundPressureLevelForInsertEarphones.InterpolateForFrequency(frequency, InterpolationAlgorithm.LogX);
			// This is the exact inverse of the method above at the same frequency, so 45.5 dB SPL
			// at 1000 Hz returns 40.
			return splLevel - offsetTone.Level;
		}
	}
}
