namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary> This class defines the Tinnitus bandwidth correction for 4 segment devices. </summary>
    public class FourSegmentTinnitusBandWidthCalculator : ITinnitusBandWidthCalculator
    {
        /// <summary> Gets the band width correction for the specified frequency band. </summary>
        /// <param name="bandIndex">This parameter is not used by this method.</param>
        /// <returns>Slope correction for the input frequency band.</returns>
        public double GetBandWidthCorrection(int bandIndex)
        {
            // A correction of zero means no slope correction for any band on 4 segment devices,
            // whatever the index.
            return 0;
        }

        /// <summary>This method returns the tinnitus band of the given input.</summary>
        /// <remarks> This class exists to resolve the difference between 4 and 8 segment systems.</remarks>
        /// <param name="bandIndex">The index of a single frequency band.</param>
        /// <param name="widthOfBand">The width of a single frequency band.</param>
        /// <returns>The bandwidth for the specified frequency band.</returns>
        public double GetWidthOfTinnitusBand(int bandIndex, double widthOfBand)
        {
            // The band width is passed through unchanged, and the band index is ignored.
            return widthOfBand;
        }
    }
}
