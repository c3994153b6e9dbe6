/*
 * Command contract with three ways to play a tone at a given frequency and level: open-ended, for
 * one fixed duration, or repeating with tone and silence durations.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartToneV1A instead.")]
    public interface IAudioStartToneCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartToneAsync(int frequency, int level);

        Task PlayToneAsync(int frequency, int level, TimeSpan duration);

        Task StartRepeatingToneAsync(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration);
    }
}
