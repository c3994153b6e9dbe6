using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Manages real ear data by allowing import of REM session XML files. This integration is known as Aided sound field REM or aided
    /// measured REAR.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.IFeature" />
    /// <seealso cref="PRINOZO.Common.EAModel.IModelChangeNotifier" />
    public interface IMeasuredRealEarDataFeature : IFeature, IModelChangeNotifier
    {
        /// <summary>
        /// Gets the automatic real ear measurement sub feature.
        /// </summary>
        IAutoRealEarMeasurementSubFeature AutoRealEarMeasurementSubFeature { get; }

        /// <summary>
        /// Gets the acoustic model optimization sub feature.
        /// </summary>
        IAcousticModelOptimizationSubFeature AcousticModelOptimizationSubFeature { get; }

        /// <summary>
        /// Gets the supported acoustic model optimization type (either v1 or v2).
        /// </summary>
        AcousticModelOptimizationType SupportedAcousticModelOptimizationType { get; }

        /// <summary>
        /// Clears all measured data.
        /// </summary>
        void ClearAllMeasuredData();

        /// <summary>
        /// Sets the measured real ear data result.
        /// </summary>
        /// <param name="realEarCouplerDifferenceInsert">The real ear to coupler difference/insert in dB.</param>
        /// <param name="realEarUnaidedGain">The real ear unaided gain in dB.</param>
        /// <param name="residualCavityCorrection">The residual cavity correction in dB.</param>
        /// <param name="ventInCorrection">The vent in correction in dB.</param>
        /// <param name="ventOutCorrection">The vent out correction in dB.</param>
        void SetModelingParameters(Spectrum realEarCouplerDifferenceInsert = null, Spectrum realEarUnaidedGain = null, Spectrum residualCavityCorrection = null,
                                   Spectrum ventInCorrection = null, Spectrum ventOutCorrection = null);

        /// <summary>
        /// Gets a value indicating whether the real ear measured modeling/aided sound field test parameters have been set.
        /// </summary>
        bool UsesRealEarModelingParameters { get; }

        /// <summary>
        /// Gets the real ear to coupler difference/insert (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum RealEarCouplerDifferenceInsert { get; }

        /// <summary>
        /// Gets the real ear unaided gain (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum RealEarUnaidedGain { get; }

        /// <summary>
        /// Gets the residual cavity correction (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum ResidualCavityCorrection { get; }

        /// <summary>
        /// Gets the vent in correction (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum VentInCorrection { get; }

        /// <summary>
        /// Gets the vent out correction (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum VentOutCorrection { get; }

        /// <summary>
        /// Gets the Spectrum definition used for the modeling parameters.
        /// </summary>
        SpectrumDefinition ModelingSpectrumDefinition { get; }
    }
}
