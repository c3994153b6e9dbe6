/*
 * Describes a sound level meter stream notification: stopped and data-loss flags plus a list of
 * frames. Each frame holds an input and an output level in dBFS. It declares its own data-provider
 * version, and ToString can include or leave out the frames.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;

[assembly: GenerateDataProviderVersion(Name = "Piccolo.AUD.V1.11.V1")]
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "AudSLMStream", Description = "SLM audio data stream.")]
    public interface IAudSoundLevelMeterStreamV1Notification
    {
        [GenerateDataProvider(Name = nameof(Stopped), Description = "Stream is stopped.")]
        bool Stopped { get; }
        [GenerateDataProvider(Name = nameof(DataLoss), Description = "Data loss occurred while streaming.")]
        bool DataLoss { get; }
        [GenerateDataProvider(Name = nameof(Frame), Description = "Frames.")]
        [GenerateDataProvider(NameProvider = typeof(NameProviderIndex))]
        IReadOnlyList<IAudSoundLevelMeterStreamV1NotificationFrame> Frame { get; }
        IReadOnlyList<byte> GetBytes();
        string ToString(bool includeFrames);
    }
    [GenerateDataProvider(Name = "AudSLMFrame", Description = "SoundLevelMeterStream Notification frame.")]
    public interface IAudSoundLevelMeterStreamV1NotificationFrame
    {
        /// <summary>
        /// Held as a double but published to the data provider as short; OutputLevel works the same
        /// way.
        /// </summary>
        [GenerateDataProvider(Name = nameof(InputLevel), Description = "The level of the input signal in dBFS.", Type = typeof(short))]
        double InputLevel { get; }
        [GenerateDataProvider(Name = nameof(OutputLevel), Description = "The level of the output signal in dBFS.", Type = typeof(short))]
        double OutputLevel { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
