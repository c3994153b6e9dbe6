namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    /// <summary>
    /// Provides generic prediction data for modeling the acoustic coupling response
    /// </summary>
    public interface IModelPredictionDataProvider
    {
        /// <summary>
        /// Gets the prediction data for the transfer function modeling the
        /// coupler-adjusted receiver response to the ear canal RECD HA
        /// </summary>
        /// <returns></returns>
        MathNet.Numerics.LinearAlgebra.Matrix<double> GetRecdPredictionData();

        /// <summary>
        /// Gets the prediction data for the transfer function modeling the
        /// response to the microphone in the vent to the ear canal RECD HA
        /// </summary>
        /// <returns></returns>
        MathNet.Numerics.LinearAlgebra.Matrix<double> GetVentInPredictionData();

        /// <summary>
        /// Gets the prediction data for the transfer function modeling the
        /// response to the vent residual and secondary path to the ear canal RECD HA
        /// </summary>
        /// <returns></returns>
        MathNet.Numerics.LinearAlgebra.Matrix<double> GetVentOutPredictionData();

        /// <summary>
        /// Gets the secondary path calibration scaling or unscaling, if applicable
        /// </summary>
        double SecondaryPathCalibrationScaling { get; }

        /// <summary>
        /// Gets the real ear coupler difference calibration scaling or unscaling, if applicable
        /// </summary>
        double RealEarCouplerDifferenceCalibrationScaling { get; }

        /// <summary>
        /// Gets the average receiver signal path model used to calibrate the secondary path model
        /// </summary>
        PRINOZO.Common.ComponentFramework.Data.Spectrum AverageReceiverModel { get; }

        /// <summary>
        /// Gets the transform from ear canal RECD HA to 2cc for vent-out fitting calculations,
        /// or transform from 2cc to 7151711 HA ERTF for vent-in fitting calculations
        /// </summary>
        PRINOZO.Common.ComponentFramework.Data.Spectrum CouplerTransform2ccTo711 { get; }

        /// <summary>
        /// Gets the correction from 7151711 HA ERTF to ear canal RECD HA for vent-in fitting calculations
        /// Units: dBRE[1 Pa/(7151711 reference microphone output sensitivity in Volts/Pascal)]-dBRE[1 Pa/(RECD[kHz] in Volts/Pascal)]
        /// </summary>
        PRINOZO.Common.ComponentFramework.Data.Spectrum RealEarCouplerDifferenceCorrection { get; }
    }
}
