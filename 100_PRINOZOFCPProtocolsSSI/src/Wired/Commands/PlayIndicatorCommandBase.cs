/*
 * Base for commands that make the device play an indicator. Derived classes map an Indicator to a
 * device code, returning null when it is unsupported. The public methods reject unsupported
 * indicators with ArgumentOutOfRangeException before anything is sent. In these base
 * implementations the mapped code appears only in the log message. The bytes sent are
 * PlayIndicatorCommandV1.PlayIndicatorCommandCode and, where used, a repeat count. The protected
 * overloads are virtual, so derived classes can change what is sent. Availability requires the
 * PlayIndicator capability unless an override says otherwise.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public abstract class PlayIndicatorCommandBase : IPlayIndicatorCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// Decides whether the one-shot PlayIndicator appends a repeat count of 1. The
        /// parameterless constructor leaves it false.
        /// </summary>
        private readonly bool _includeRepeatCount;

        [NeedsDependency]
        protected readonly ICanExecuteSlaveCommand Connection;
        [NeedsDependency]
        protected readonly ICategorizedLogger Logger;

        protected PlayIndicatorCommandBase()
        {
            _includeRepeatCount = false;
        }

        protected PlayIndicatorCommandBase(bool includeRepeatCount)
        {
            _includeRepeatCount = includeRepeatCount;
        }

        /// <summary>
        /// Return null for any indicator the device cannot play. The public methods turn null into
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected abstract int? GetIndicatorCode(Indicator indicator);

        public void PlayIndicator(Indicator indicator)
        {
            var indicatorCode = GetIndicatorCode(indicator);

            if (!indicatorCode.HasValue)
                throw new ArgumentOutOfRangeException(nameof(indicator), indicator, "Indicator not supported.");

            // Dispatches to the protected int overload, which derived classes may override.
            PlayIndicator(indicatorCode.Value);
        }

        public async Task StartPlayingIndicatorAsync(Indicator indicator, int repeatCount)
        {
            var indicatorCode = GetIndicatorCode(indicator);

            if (!indicatorCode.HasValue)
                throw new ArgumentOutOfRangeException(nameof(indicator), indicator, "Indicator not supported.");

            await StartPlayingIndicatorAsync(indicatorCode.Value, repeatCount).ConfigureAwait(false);
        }

        protected virtual void PlayIndicator(int indicatorCode)
        {
            Logger.Debug(FormattableString.Invariant($"Play Indicator -> {indicatorCode}"));

            // With the flag set the device gets the play code then 1; otherwise it gets the play
            // code alone.
            if (_includeRepeatCount)
                Connection.ExecuteSlaveCommand(
                    new[]
                        {
                            PlayIndicatorCommandV1.PlayIndicatorCommandCode,
                            (byte)1
                        }, true);
            else
                Connection.ExecuteSlaveCommand(new[] { PlayIndicatorCommandV1.PlayIndicatorCommandCode }, true);
        }

        protected virtual async Task StartPlayingIndicatorAsync(int indicatorCode, int repeatCount)
        {
            // The count is checked against byte.MinValue and byte.MaxValue before the byte cast
            // below, so a value such as 300 throws instead of wrapping to 44.
            repeatCount.ThrowIfOutOfBounds(nameof(repeatCount), byte.MinValue, byte.MaxValue);

            Logger.Debug(FormattableString.Invariant($"Start playing Indicator -> {indicatorCode}"));
            // Always sends the repeat count, whatever _includeRepeatCount is set to.
            await Connection.ExecuteSlaveCommandAsync(new[]
            {
                PlayIndicatorCommandV1.PlayIndicatorCommandCode,
                (byte)repeatCount
            }, true).ConfigureAwait(false);
        }

        public virtual bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // Virtual so that derived commands can tie availability to other capabilities.
            return capabilities.Contains(Capability.PlayIndicator);
        }
    }
}
