/*
 * Defines a string-backed enumeration of receiver types with named shared instances. It also picks
 * a default of Stock or CustomAP from an audiogram's air-conduction thresholds. That path passes
 * the thresholds through the audiogram fill step, reads the curve at 250, 500 and 1000 Hz, and
 * compares those points with fixed limits.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class RicReceiverType : StringEnumerationBase<RicReceiverType>
    {
        public RicReceiverType()
        {
        }

        public RicReceiverType(string ricReceiverType) : base(ricReceiverType)
        {
        }

        #region Static Factory Members

        public static RicReceiverType Unknown { get; } = new RicReceiverType("Unknown");

        public static RicReceiverType Stock { get; } = new RicReceiverType("Stock");

        /// <summary>
        /// The CustomAP member carries the string value "Custom", not its property name.
        /// </summary>
        public static RicReceiverType CustomAP { get; } = new RicReceiverType("Custom");

        public static RicReceiverType CustomHealthable { get; } = new RicReceiverType("CustomHealthable");

        public static RicReceiverType StockWithMic { get; } = new RicReceiverType("StockWithMic");

        /// <summary>
        /// Gets the recommended acoustic options for RIC using the audiogram.
        /// </summary>
        /// <returns></returns>
        public static RicReceiverType GetDefaultRicReceiverTypeFromAudiogram(IAudiogram audiogram)
        {
            var thresholds = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(audiogram.AirConductionThresholds);

            return GetDefaultAcousticOptionForRicUsingAudiogram(thresholds);
        }

        private static RicReceiverType GetDefaultAcousticOptionForRicUsingAudiogram(AudiogramSpectrum thresholdCurve)
        {
            // This variable holds the 250 Hz threshold.
            var fourHunderdHertzThreshold = thresholdCurve[250].Value;
            var fiveHundredHertzThreshold = thresholdCurve[500].Value;
            var thousandHertzThreshold = thresholdCurve[1000].Value;

            // The limits are strictly greater than. With 60 at 1000 Hz and 50 at both 250 and 500
            // Hz, the result is Stock; 61 at 1000 Hz, or 51 at either low frequency, gives
            // CustomAP.
            if (thousandHertzThreshold > 60 || fourHunderdHertzThreshold > 50 || fiveHundredHertzThreshold > 50)
                return CustomAP;
            return Stock;
        }

        #endregion
    }
}
