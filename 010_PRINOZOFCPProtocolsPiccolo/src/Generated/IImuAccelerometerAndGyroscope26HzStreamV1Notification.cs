/*
 * One IMU stream notification: stopped and data-loss flags plus a list of frames, each holding
 * three accelerometer and three gyroscope axes as doubles.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuAccelerometerAndGyroscope26HzStreamV1Notification
    {
        bool Stopped { get; }

        bool DataLoss { get; }

        IReadOnlyList<IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame> Frame { get; }

        IReadOnlyList<byte> GetBytes();

        /// <summary>
        /// The flag chooses whether the frames appear in the text.
        /// </summary>
        string ToString(bool includeFrames);
    }

    public interface IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame
    {
        double AccelerometerX { get; }

        double AccelerometerY { get; }

        double AccelerometerZ { get; } 

        double GyroscopeX { get; }

        double GyroscopeY { get; }

        double GyroscopeZ { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
