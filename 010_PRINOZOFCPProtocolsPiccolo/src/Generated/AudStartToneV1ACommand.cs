/*
 * Checks tone settings, converts them to the byte and ushort sizes the inner command factory
 * takes, and builds Piccolo tone commands from them. Each Create method checks the range of its
 * arguments and converts them. It then passes frequency, level, tone duration and silence duration
 * to CreateCommand, using zero for any part its mode lacks. Each Async method builds the same
 * command and runs it through the command processor. IsSupported simply reports the inner
 * command's value.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class AudStartToneV1ACommand : IAudStartToneV1aCommand
	{
		private readonly IInternalAudStartToneV1aCommand _internalCommand;
		private readonly IPiccoloCommandProcessor _commandProcessor;

		public AudStartToneV1ACommand(IInternalAudStartToneV1aCommand internalStartToneV1, IPiccoloCommandProcessor commandProcessor)
		{
			_internalCommand = internalStartToneV1;
			_commandProcessor = commandProcessor;
		}

		public bool IsSupported => _internalCommand.IsSupported;

		private byte GetLevelAsByte(int level)
		{
			// The level is range-checked against 1 to 95 before the cast, so the byte cast can
			// never wrap.
			return (byte)level.ThrowIfOutOfBounds(nameof(level), 1, 95);
		}

		private ushort GetFrequencyAsUshort(int frequency)
		{
			return (ushort)frequency.ThrowIfOutOfBounds(nameof(frequency), 0, 9999);
		}

		private ushort GetDurationAsUshort(TimeSpan duration, bool allowedToBeZero)
		{
			// Convert.ToInt32 rounds fractional milliseconds to the nearest even value, so 1.5 ms
			// becomes 2 and 0.5 ms becomes 0. A result of 0 then fails the non-zero check below.
			int durationInMilliseconds = Convert.ToInt32(duration.TotalMilliseconds);
			if (!allowedToBeZero)
			{
				// The upper bound ushort.MaxValue keeps the cast lossless, and the lower bound 1
				// rejects a zero length.
				return (ushort)durationInMilliseconds.ThrowIfOutOfBounds(nameof(duration), 1, ushort.MaxValue);
			}

			return (ushort)durationInMilliseconds.ThrowIfOutOfBounds(nameof(duration), 0, ushort.MaxValue);
		}

		public async Task StartToneAsync(int frequency, int level)
		{
			var command = CreateStartToneCommand(frequency, level);
			await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}

		public IPiccoloCommand<INullResponse> CreateStartToneCommand(int frequency, int level)
		{
			byte levelAsByte = GetLevelAsByte(level);
			ushort frequencyAsUshort = GetFrequencyAsUshort(frequency);
			// Both durations are sent as zero here. The play and repeating variants never send
			// zero there, because they check their durations with a minimum of 1.
			var command = _internalCommand.CreateCommand(frequencyAsUshort, levelAsByte, 0, 0);
			return command;
		}

		public async Task PlayToneAsync(int frequency, int level, TimeSpan duration)
		{
			var command = CreatePlayToneCommand(frequency, level, duration);
			await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}

		public IPiccoloCommand<INullResponse> CreatePlayToneCommand(int frequency, int level, TimeSpan duration)
		{
			byte levelAsByte = GetLevelAsByte(level);
			ushort frequencyAsUshort = GetFrequencyAsUshort(frequency);
			ushort durationAsUshort = GetDurationAsUshort(duration, false);
			var command = _internalCommand.CreateCommand(frequencyAsUshort, levelAsByte, durationAsUshort, 0);
			return command;
		}

		public async Task StartRepeatingToneAsync(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration)
		{
			var command = CreateStartRepeatingToneCommand(frequency, level, toneDuration, silenceDuration);
			await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}

		public IPiccoloCommand<INullResponse> CreateStartRepeatingToneCommand(int frequency, int level, TimeSpan toneDuration, TimeSpan silenceDuration)
		{
			byte levelAsByte = GetLevelAsByte(level);
			ushort frequencyAsUshort = GetFrequencyAsUshort(frequency);
			ushort toneDurationAsUshort = GetDurationAsUshort(toneDuration, false);
			// The silence must also be at least 1 ms, so a repeating tone always has a non-zero
			// gap.
			ushort silenceDurationAsushort = GetDurationAsUshort(silenceDuration, false);
			var command = _internalCommand.CreateCommand(frequencyAsUshort, levelAsByte, toneDurationAsUshort, silenceDurationAsushort);
			return command;
		}
	}
}
