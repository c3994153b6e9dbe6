using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsFallAccelerometerModalityV1 : IMmsBaseModalityV1
    {
        /// <summary>
        /// Each frame decodes to one sample per axis.
        /// </summary>
        IReadOnlyList<IMmsFallAccelerometerModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsFallAccelerometerModalityV1Frame
    {
        /// <summary>
        /// Axis values are already converted to double; GetBytes returns the frame's bytes.
        /// </summary>
        double XAxis { get; }
        double YAxis { get; }
        double ZAxis { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
