/*
 * Sends tone commands through one factory signature taking frequency, level, tone milliseconds and
 * silence milliseconds. The three methods differ only in the durations they supply: none, a tone
 * length, or a tone plus a silence length. Each TimeSpan is converted and checked before the
 * command is built.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartToneV1A instead.", false)]
    public class AudioStartToneCommand : IAudioStartToneCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartToneCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task StartToneAsync(int frequency, int level)
        {
            // Both durations are 0 here, a value the other two methods never pass, because they
            // reject anything under 1 ms.
            var command = _commandFactory.CreateCommand(frequency, level, 0, 0);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        public async Task PlayToneAsync(int frequency, int level, TimeSpan duration)
        {
            // Convert.ToInt32 rounds TotalMilliseconds to the nearest integer, with ties going to
            // even. For example, 1.4 ms gives 1 and passes, 0.5 ms gives 0 and is rejected, and
            // 1.5 ms gives 2. Spans outside the int range throw OverflowException.
            int durationInMs = Convert.ToInt32(duration.TotalMilliseconds).ThrowIfLessThan(nameof(duration), 1);

            IPiccoloCommand command = _commandFactory.CreateCommand(frequency, level, durationInMs, 0);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        public async Task StartRepeatingToneAsync(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration)
        {
            int toneDurationInMs = Convert.ToInt32(toneDuration.TotalMilliseconds).ThrowIfLessThan(nameof(toneDuration), 1);
            // Silence is checked after tone, so when both are invalid the error names
            // toneDuration. Nothing is sent unless both checks pass.
            int silenceDurationInMs = Convert.ToInt32(silenceDuration.TotalMilliseconds).ThrowIfLessThan(nameof(silenceDuration), 1);

            IPiccoloCommand command = _commandFactory.CreateCommand(frequency, level, toneDurationInMs, silenceDurationInMs);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
