using System;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides width of tinnitus bands and corrections of band bandwidth for three band system.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.ITinnitusBandWidthCalculator" />
    public class ThreeSegmentTinnitusBandWidthCalculator : ITinnitusBandWidthCalculator
    {
        /// <summary>
        /// Band 0 is treated as half its tinnitus width; 20·log10(0.5) is about -6.02 dB.
        /// </summary>
        private const double BandCorrectionFactor = 0.5;

        /// <summary>
        /// Gets the band width correction which corresponds to the channel index (restricted to 0, ... 2).
        /// </summary>
        /// <param name="bandIndex">Index of the band (0, ... 2).</param>
        /// <returns>Band width correction.</returns>
        public double GetBandWidthCorrection(int bandIndex)
        {
            // Only band 0 gets a correction; any other index, including out-of-range ones, gets 0
            // dB.
            switch (bandIndex)
            {
                case 0:
                    return 20 * Math.Log10(BandCorrectionFactor);
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Converts the band width of the band corresponding to provided band index, to a tinnitus band width.
        /// </summary>
        /// <param name="bandIndex">Index of the band which corresponds to the provided band width.</param>
        /// <param name="widthOfBand">Width of the band corresponding to <paramref name="bandIndex"/>.</param>
        /// <returns>Width converted to tinnitus band width.</returns>
        public double GetWidthOfTinnitusBand(int bandIndex, double widthOfBand)
        {
            // Band 0 is doubled here while its level is cut by about 6 dB in
            // GetBandWidthCorrection; the two are meant to be used together.
            switch (bandIndex)
            {
                case 0:
                    // For example, a 300 Hz band 0 counts as 600 Hz, adding 10·log10(600), about
                    // 27.8 dB, in the offset.
                    return widthOfBand * 2.0;
                default:
                    return widthOfBand;
            }
        }
    }
}
