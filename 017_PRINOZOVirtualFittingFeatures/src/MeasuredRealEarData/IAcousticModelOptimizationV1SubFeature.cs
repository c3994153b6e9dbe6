using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Defines a measured real ear data which supports acoustic modeling v1.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.MeasuredRealEarData.IAcousticModelOptimizationSubFeature" />
    public interface IAcousticModelOptimizationV1SubFeature : IAcousticModelOptimizationSubFeature, IModelChangeNotifier
    {
        /// <summary>
        /// Gets a value indicating whether is measured vent correction is used.
        /// </summary>
        bool IsMeasuredVentCorrectionEnabled { get; }

        /// <summary>
        /// Gets the measured vent vector index that was stored by the last fit session.
        /// </summary>
        int MeasuredVentVectorIndex { get; }

        /// <summary>
        /// Sets measured vent correction vector index to be used when serializing the instrument.
        /// </summary>
        /// <param name="ventVectorIndex">Index of the vent vector.</param>
        void SetVentCorrectionVectorIndex(int ventVectorIndex);
    }
}
