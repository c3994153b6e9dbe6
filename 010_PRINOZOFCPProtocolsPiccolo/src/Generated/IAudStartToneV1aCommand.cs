/*
 * Offers three tone requests, each in an Async form and a Create form: a plain start, a play
 * limited by a duration, and a repeating tone that alternates tone and silence durations. System
 * is imported for TimeSpan.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartToneV1aCommand : IIsSupportedCommand
    {
        Task StartToneAsync(int frequency, int level);
        IPiccoloCommand<INullResponse> CreateStartToneCommand(int frequency, int level);
        Task PlayToneAsync(int frequency, int level, TimeSpan duration);
        IPiccoloCommand<INullResponse> CreatePlayToneCommand(int frequency, int level, TimeSpan duration);
        Task StartRepeatingToneAsync(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration);
        IPiccoloCommand<INullResponse> CreateStartRepeatingToneCommand(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration);
    }
}
