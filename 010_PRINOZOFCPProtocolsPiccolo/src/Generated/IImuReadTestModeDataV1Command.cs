/*
 * Reads IMU test-mode data. The request takes separate accelerometer and gyroscope counts, and the
 * response is a list of frames with signed 16-bit X, Y and Z values.
 */
using System.Collections.Generic;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuReadTestModeDataV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Each count is one byte, which caps it at 255.
        /// </summary>
        System.Threading.Tasks.Task<IImuReadTestModeDataV1Response> ReadTestModeDataAsync(byte accelerometerCount, byte gyroscopeCount);

        IPiccoloCommand<IImuReadTestModeDataV1Response> CreateCommand(byte accelerometerCount, byte gyroscopeCount);
    }

    public interface IImuReadTestModeDataV1Frame
    {
        short XAxis { get; }

        short YAxis { get; }

        short ZAxis { get; }

        IReadOnlyList<byte> GetBytes();
    }

    public interface IImuReadTestModeDataV1Response
    {
        IReadOnlyList<IImuReadTestModeDataV1Frame> Frame { get; }

        /// <summary>
        /// The flag chooses whether the frame list is included in the text.
        /// </summary>
        string ToString(bool includeFrames);

        IReadOnlyList<byte> GetBytes();
    }
}
