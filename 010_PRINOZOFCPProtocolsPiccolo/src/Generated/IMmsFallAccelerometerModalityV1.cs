using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface definition for the Fall_Accelerometer modality
    /// </summary>
    public interface IMmsFallAccelerometerModalityV1 : IMmsBaseModalityV1
    {
        /// <summary>
        /// Each frame decodes to one sample per axis.
        /// </summary>
        IReadOnlyList<IMmsFallAccelerometerModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    /// <summary>
    /// Interface definition for the Ex_003_FallAccelFrame modality
    /// </summary>
    public interface IMmsFallAccelerometerModalityV1Frame
    {
        /// <summary>
        /// Axis values are already converted to double; GetBytes returns the frame's bytes.
        /// X-axis tilt
        /// </summary>
        double XAxis { get; }

        /// <summary>
        /// Y-axis tilt
        /// </summary>
        double YAxis { get; }

        /// <summary>
        /// Z-axis tilt
        /// </summary>
        double ZAxis { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
