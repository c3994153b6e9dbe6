using PRINOZO.Common.DataAccess;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    /// <summary>
    /// Represent the result from UnreliableMeasurement
    /// </summary>
    public enum UnreliableMeasurementResult
    {
        /// <summary>
        /// Measurement is normal and reliable.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Measurement is unreliable. Early reflection is detected.
        /// </summary>
        UnreliableMeasurement = 1,
    }

    /// <summary>
    /// An unreliable measurement detection algorithm that only checks for early reflections
    /// </summary>
    public interface IUnreliableMeasurementAlgorithm
    {
        /// <summary>
        /// Evaluates Unreliable Measurement
        /// </summary>
        /// <param name="inwardMicImpulseResponse"></param>
        /// <param name="scaledTalnomexStimulus"></param>
        /// <param name="inwardMicMeasuredResponse"></param>
        /// <param name="deviceSpecificReceiverSensitivity"></param>
        /// <param name="inwardMicAmpGain"></param>
        /// <param name="inwardMicDecimationFilterGain"></param>
        /// <returns></returns>
        UnreliableMeasurementResult EvaluateUnreliableMeasurement(IReadOnlyList<double> inwardMicImpulseResponse,
            IReadOnlyList<double> scaledTalnomexStimulus, IReadOnlyList<double> inwardMicMeasuredResponse, PRINOZO.Common.ComponentFramework.Data.Spectrum deviceSpecificReceiverSensitivity, double inwardMicAmpGain, double inwardMicDecimationFilterGain);
    }
}
