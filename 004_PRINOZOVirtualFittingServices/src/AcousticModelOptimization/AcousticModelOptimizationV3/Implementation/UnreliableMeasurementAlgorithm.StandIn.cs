using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    /// <summary>
    /// Stand-in: the early reflection check of an inward-facing microphone measurement. Its algorithm (which
    /// reflections, thresholds and gains make a measurement unreliable) is not part of this source, so the
    /// evaluation refuses.
    /// </summary>
    public class UnreliableMeasurementAlgorithm : IUnreliableMeasurementAlgorithm
    {
        public UnreliableMeasurementResult EvaluateUnreliableMeasurement(IReadOnlyList<double> inwardMicImpulseResponse, IReadOnlyList<double> scaledTalnomexStimulus,
            IReadOnlyList<double> inwardMicMeasuredResponse, Spectrum deviceSpecificReceiverSensitivity, double inwardMicAmpGain, double inwardMicDecimationFilterGain)
        {
            throw new NotSupportedException("The unreliable measurement detection of the acoustic model optimization is not available.");
        }
    }
}
