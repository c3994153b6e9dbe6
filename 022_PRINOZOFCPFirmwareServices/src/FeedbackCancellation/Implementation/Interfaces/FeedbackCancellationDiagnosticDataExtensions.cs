/*
 * Copies max-stable-gain results into the entries of Data, indexed by
 * FeedbackCancellationDiagnosticType, with one overload per result type. On success each overload
 * stores the computed curves, delay and filter data. On failure it stores the validity flags and
 * zero-filled arrays of the same lengths as the curves. Keys that a branch does not write keep
 * whatever value Data already held for them.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces
{
    using System.Linq;

    /// <summary>
    /// Extension methods for <see cref="IFBCDiagnosticData"/>.
    /// </summary>
    public static class FeedbackCancellationDiagnosticDataExtensions
    {
        /// <summary>
        /// Populates <see cref="IFBCDiagnosticData.Data"/> with results from AVS calculations.
        /// </summary>
        /// <param name="self">This instance.</param>
        /// <param name="results">Results from AVS calculations.</param>
        public static void PopulateWith(this IFBCDiagnosticData self, MaxStableGainResults results)
        {
            // Success needs every per-frequency flag to be true. Enumerable.All returns true for
            // an empty sequence, so an empty SuccessValue takes this branch.
            if (results.SuccessValue.All(x => x == true))
            {
                // The longer curve picks the mode, and a tie picks omni. For example, 24
                // directional points against 16 omni points gives "Directional", while 24 against
                // 24 gives "Omni".
                string subBandDirectionalityMode = results.FbcOnDirectionalCurve.Length > results.FbcOnOmniCurve.Length ? "Directional" : "Omni";
                self.Data[FeedbackCancellationDiagnosticType.BulkDelay] = results.BulkDelay;
                // SuccessValue returns the results object's own backing array, so the stored flags
                // are that array, not a copy.
                self.Data[FeedbackCancellationDiagnosticType.ValidityFlags] = results.SuccessValue;
                self.Data[FeedbackCancellationDiagnosticType.FbcOnOmniCurve] = results.FbcOnOmniCurve;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmniCurve] = results.FbcOffOmniCurve;
                self.Data[FeedbackCancellationDiagnosticType.SubBandDirectionalityMode] = subBandDirectionalityMode;
                self.Data[FeedbackCancellationDiagnosticType.SubBandFilterCoefficients] = results.SubBandFilters;
                self.Data[FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve] = results.FbcOnDirectionalCurve;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve] = results.FbcOffDirectionalCurve;
                // MaxStableGainResults has no high-frequency directional curves, so these keys are
                // set to null. This also clears any values left by the other overload.
                self.Data[FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve] = null;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve] = null;
                self.Data[FeedbackCancellationDiagnosticType.ImpulseResponseVectors] = results.ImpulseResponseVectors;
            }
            else
            {
                // On failure, BulkDelay, SubBandDirectionalityMode, SubBandFilterCoefficients and
                // ImpulseResponseVectors are not written here.
                self.Data[FeedbackCancellationDiagnosticType.ValidityFlags] = results.SuccessValue;
                // A new double array is all zeros, so a 24-point curve becomes 24 zeros of the
                // same size as the real result.
                self.Data[FeedbackCancellationDiagnosticType.FbcOnOmniCurve] = new double[results.FbcOnOmniCurve.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmniCurve] = new double[results.FbcOffOmniCurve.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve] = new double[results.FbcOnDirectionalCurve.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve] = new double[results.FbcOffDirectionalCurve.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve] = null;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve] = null;
            }
        }

        /// <summary>
        /// Populates <see cref="IFBCDiagnosticData.Data"/> with results from tesla AVS calculations.
        /// </summary>
        /// <param name="self">This instance.</param>
        /// <param name="results">Results from AVS calculations.</param>
        public static void PopulateWith(this IFBCDiagnosticData self, TeslaMaxStableGainResults results)
        {
            // This check is independent of Success, so the inward mic response and the stimulus
            // are stored even when the calculation failed.
            if (results.MeasuredInwardMicResponse != null)
            {
                self.Data[FeedbackCancellationDiagnosticType.MeasuredInwardMicResponse] = results.MeasuredInwardMicResponse;
                self.Data[FeedbackCancellationDiagnosticType.ScaledStimulusSignal] = results.Stimulus;
            }

            if (results.Success)
            {
                // The stimulus is written again here so that a successful result stores it even
                // when MeasuredInwardMicResponse is null.
                self.Data[FeedbackCancellationDiagnosticType.ScaledStimulusSignal] = results.Stimulus;
                self.Data[FeedbackCancellationDiagnosticType.BetaInit] = results.BetaInit;
                self.Data[FeedbackCancellationDiagnosticType.BulkDelay] = results.BulkDelay;
                // Here ValidityFlags holds a single overall flag, whereas the other overload
                // stores one flag per frequency point.
                self.Data[FeedbackCancellationDiagnosticType.ValidityFlags] = new[] { results.Success };
                self.Data[FeedbackCancellationDiagnosticType.SteeringVector] = results.SteeringVector;
                // The 24-point curves go to the shared curve keys. Only the 120-point off-omni
                // curve has a key of its own.
                self.Data[FeedbackCancellationDiagnosticType.FbcOnOmniCurve] = results.FbcOnOmniCurve24;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmni120PointCurve] = results.FbcOffOmniCurve120;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmniCurve] = results.FbcOffOmniCurve24;
                self.Data[FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve] = results.FbcOnDirectionalCurve24;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve] = results.FbcOffDirectionalCurve24;
                self.Data[FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve] = results.FbcOnHfDirectionalCurve24;
                self.Data[FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve] = results.FbcOffHfDirectionalCurve24;
                self.Data[FeedbackCancellationDiagnosticType.RearOmniImpulseResponse] = results.RearOmniImpulseResponse;
                self.Data[FeedbackCancellationDiagnosticType.FrontOmniImpulseResponse] = results.FrontOmniImpulseResponse;
            }
            else
            {
                self.Data[FeedbackCancellationDiagnosticType.ValidityFlags] = new[] { results.Success };
                // Length is read from each of these curves, so they must be set even when Success
                // is false.
                self.Data[FeedbackCancellationDiagnosticType.FbcOnOmniCurve] = new double[results.FbcOnOmniCurve24.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmni120PointCurve] = new double[results.FbcOffOmniCurve120.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffOmniCurve] = new double[results.FbcOffOmniCurve24.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve] = new double[results.FbcOnDirectionalCurve24.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve] = new double[results.FbcOffDirectionalCurve24.Length];
                // The high-frequency curves may be absent. A null curve stays null, and otherwise
                // it is replaced by zeros of the same length.
                self.Data[FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve] = results.FbcOnHfDirectionalCurve24 == null ? null : new double[results.FbcOnHfDirectionalCurve24.Length];
                self.Data[FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve] = results.FbcOffHfDirectionalCurve24 == null ? null : new double[results.FbcOffHfDirectionalCurve24.Length];
            }
        }
    }
}
