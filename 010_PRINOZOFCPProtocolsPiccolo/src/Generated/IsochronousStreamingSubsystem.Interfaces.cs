/*
 * Declares a stream-capabilities query returning a set of integers, a base stream notification,
 * and a subsystem exposing that query. The notification carries a stream id, stopped and data-loss
 * flags, and a payload. It converts into a sound-level-meter notification or a 26 Hz
 * accelerometer-and-gyroscope notification.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region command interfaces

    public interface IIssGetStreamCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetStreamCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }

    #endregion

    #region notification interfaces

    public interface IIssBaseStreamV1Notification
    {
        IssStreamIds StreamId { get; }
        bool Stopped { get; }
        bool DataLoss { get; }
        IReadOnlyList<byte> Payload { get; }

        IReadOnlyList<byte> GetBytes();
        IAudSoundLevelMeterStreamV1Notification ToAudSoundLevelMeterStreamV1Notification();
        IImuAccelerometerAndGyroscope26HzStreamV1Notification ToImuAccelerometerAndGyroscope26HzStreamV1Notification();
    }
    #endregion

    public interface IIsochronousStreamingSubsystem
    {
        IIssGetStreamCapabilitiesV1Command GetStreamCapabilitiesV1 { get; }
    }
}
