namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Defines a measured real ear data which supports acoustic modeling v3.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.MeasuredRealEarData.IAcousticModelOptimizationSubFeature" />
    public interface IAcousticModelOptimizationV3SubFeature : IAcousticModelOptimizationSubFeature
    {
        /// <summary>
        /// Gets a value indicating whether this instance is auto fit data.
        /// </summary>
        bool IsAutoFitDataInUse { get; }

        /// <summary>
        /// Gets the inward mic decimation filter gain.
        /// </summary>
        double InwardMicDecimationFilterGain { get; }

        /// <summary>
        /// Gets the inward mic amp gain.
        /// </summary>
        double InwardMicAmpGain { get; }

        /// <summary>
        /// Sets the auto fit result for Big Whale acoustic modeling registers.
        /// </summary>
        /// <param name="autoFitResult">The auto fit result.</param>
        /// <param name="useNewModelingData">If auto fit data should be the inward mic data from the fit session or mirrored outward mic data</param>
        void SetAutoFitResult(AutoFitResult autoFitResult, bool useNewModelingData);
    }
}
