/*
 * Holds the results of the tesla max-stable-gain calculation as freely settable properties. The
 * constructor fixes only WolaDbScale, Taps and Iterations. Every other property starts at its type
 * default, so arrays are null, Success is false and numbers are zero. The PopulateWith overload
 * for this type reads these properties: Success chooses which branch runs, and
 * MeasuredInwardMicResponse being non-null gates the inward-response entries.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    using System.Numerics;

    using CYNORIA.FenleRel;

    /// <summary>
    /// The results from tesla AVS calculations.
    /// </summary>
    public class TeslaMaxStableGainResults
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TeslaMaxStableGainResults"/> class.
        /// </summary>
        public TeslaMaxStableGainResults()
        {
            this.WolaDbScale = -0.674723558426; // Global in Matlab // Introduced the Matlab correction factor of -0.674723558426 across the fcpnoahlink code
            // Taps defaults to 3 and Iterations to 0 until a caller changes them.
            this.Taps = 3;
            this.Iterations = 0;
        }

        /// <summary>
        /// BulkDelay is unsigned, whereas MaxStableGainResults.BulkDelay is a double.
        /// </summary>
        public uint BulkDelay { get; set; }

        public double[] Stimulus { get; set; }

        public double[] ErleDb { get; set; }

        /// <summary>
        /// Each curve comes in a 24-point and a 120-point form. Diagnostics copy the 24-point
        /// forms, plus only the 120-point off-omni curve.
        /// </summary>
        public double[] FbcOffDirectionalCurve24 { get; set; }

        public double[] FbcOffDirectionalCurve120 { get; set; }

        public double[] FbcOffHfDirectionalCurve24 { get; set; }

        public double[] FbcOffHfDirectionalCurve120 { get; set; }

        public double[] FbcOffOmniCurve24 { get; set; }

        public double[] FbcOffOmniCurve120 { get; set; }

        public double[] FbcOnDirectionalCurve24 { get; set; }

        public double[] FbcOnDirectionalCurve120 { get; set; }

        public double[] FbcOnHfDirectionalCurve24 { get; set; }

        public double[] FbcOnHfDirectionalCurve120 { get; set; }

        public double[] FbcOnOmniCurve24 { get; set; }

        public double[] FbcOnOmniCurve120 { get; set; }

        public double[] FrontOmniImpulseResponse { get; set; }

        public double[] RearOmniImpulseResponse { get; set; }

        public double[] MeasuredRearOmniResponse { get; set; }

        public double[] MeasuredFrontOmniResponse { get; set; }

        /// <summary>
        /// This property stays null unless it is set, and a null value skips the inward-response
        /// diagnostic entries.
        /// </summary>
        public double[] MeasuredInwardMicResponse { get; set; }

        public Complex[][] FilterCoefficientsOmni { get; set; }

        public Complex[][] FilterCoefficientsDirectional { get; set; }

        public bool Success { get; set; }

        public ComplexVector MvdrFront { get; set; }

        public ComplexVector MvdrRear { get; set; }

        public double BetaInit { get; set; }

        public double[] GainCompVector { get; set; }

        public ComplexVector SteeringVector { get; set; }

        public double WolaDbScale { get; set; }

        public int Taps { get; set; }

        public int Iterations { get; set; }
    }
}
