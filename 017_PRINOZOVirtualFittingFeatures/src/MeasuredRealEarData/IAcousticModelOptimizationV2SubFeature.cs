using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Defines a measured real ear data which supports acoustic modeling v2.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.MeasuredRealEarData.IAcousticModelOptimizationSubFeature" />
    public interface IAcousticModelOptimizationV2SubFeature : IAcousticModelOptimizationSubFeature, IModelChangeNotifier
    {
        /// <summary>
        /// Gets a value indicating whether this instance is TALNOMEX based acoustic modeling is used.
        /// </summary>
        bool IsTalnomexBasedAcousticModelingEnabled { get; }

        /// <summary>
        /// Gets the TALNOMEX based acoustic modeling type used in selecting the appropriate vert coeffs.
        /// </summary>
        int TalnomexBasedAcousticModelingVersionNumber { get; }

        /// <summary>
        /// Gets the index of TALNOMEX based acoustic modeling used in selecting the appropriate vent coeffs.
        /// </summary>
        int TalnomexBasedAcousticModelingIndex { get; }

        /// <summary>
        /// Sets TALNOMEX Based acoustic modeling correction index to be used when serializing the instrument.
        /// </summary>
        /// <param name="correctionIndex">Inex of the vent coeff to use when sending to the instrument.</param>
        /// <param name="modelingVersionNumber">The version of the acoustic modeling.</param>
        void SetTalnomexBasedAcousticModelingCorrectionIndex(int correctionIndex, int modelingVersionNumber);
    }
}
