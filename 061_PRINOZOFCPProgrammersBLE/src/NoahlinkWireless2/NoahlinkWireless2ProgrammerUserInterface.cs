using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase;
using PRINOZO.FCP.Programmers.UserInterface;
using Nibelung2.CPD;
using Nibelung2.HCI.Exceptions;
using static Nibelung2.CPD.LedPattern;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// Implementation of <see cref="IProgrammerUserInterface"/> for Noahlink Wireless 2.
    /// </summary>
    public sealed class NoahlinkWireless2ProgrammerUserInterface : NoahlinkWirelessUserInterfaceBase
    {
        /// <summary>
        /// Used to send both sides' patterns in a single call; this class never sets the lights one
        /// side at a time.
        /// </summary>
        private readonly ILedControl _ledControl;

        /// <summary>
        /// The cached pattern for the left side.
        /// </summary>
        private LedPattern _leftPattern;

        /// <summary>
        /// The cached pattern for the right side.
        /// </summary>
        private LedPattern _rightPattern;

        /// <summary>
        /// The cached <see cref="ProgrammerLedPattern"/> for the Left.
        /// </summary>
        private ProgrammerLedPattern _cacheLeftProgrammerLedPattern;
        /// <summary>
        /// The cached <see cref="ProgrammerLedPattern"/> for the Right.
        /// </summary>
        private ProgrammerLedPattern _cacheRightProgrammerLedPattern;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Constructor for dependency injection.
        /// </summary>
        /// <param name="ledControl">The noablink <see cref="ILedControl"/> object to control the LEDs.</param>
        /// <param name="logger">The optional logger</param>
        public NoahlinkWireless2ProgrammerUserInterface(ILedControl ledControl, ICategorizedLogger logger = null)
        {
            _ledControl = ledControl.ThrowIfNull(nameof(ledControl));
            _logger = logger;
        }

        /// <inheritdoc />
        protected override async Task SetLedStateForSideAsync(
            Side side,
            ProgrammerLedPattern programmerLedPattern,
            bool wasAutomaticUpdate)
        {
            LedPattern? newLeftState = null;
            LedPattern? newRightState = null;

            if (side == Side.Left)
            {
                newLeftState = GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(programmerLedPattern);
                _cacheLeftProgrammerLedPattern = programmerLedPattern;
            }
            else if (side == Side.Right)
            {
                newRightState = GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(programmerLedPattern);
                _cacheRightProgrammerLedPattern = programmerLedPattern;
            }

            // Exactly one of the two states is set here, so the callee pairs it with the other
            // side's cached pattern.
            await SetLedStateForLeftOrRightAsync(newLeftState, newRightState, wasAutomaticUpdate).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the LED states for the <see cref="Side.Left"/> and <see cref="Side.Right"/> sides.
        /// </summary>
        /// <param name="leftPattern">The optional new <see cref="LedPattern"/> for the <see cref="Side.Left"/> side.</param>
        /// <param name="rightPattern">The optional new <see cref="LedPattern"/> for the <see cref="Side.Right"/> side.</param>
        /// <param name="wasAutomaticUpdate">
        /// The optional flag to indicate this call was automatic and not due to a request from the Host Application.
        /// </param>
        private async Task SetLedStateForLeftOrRightAsync(
            LedPattern? leftPattern,
            LedPattern? rightPattern,
            bool wasAutomaticUpdate = false)
        {
            if (leftPattern.HasValue &&
                rightPattern.HasValue)
            {
                await SetLedsAndSwallowExceptionsAsync(leftPattern.Value, rightPattern.Value).ConfigureAwait(false);

                // The timestamp is updated even when the send failed, because
                // SetLedsAndSwallowExceptionsAsync never throws. Only the sides that were actually
                // requested are passed; the other is null.
                UpdateTimestampOnSetLeds(_cacheLeftProgrammerLedPattern, _cacheRightProgrammerLedPattern, wasAutomaticUpdate);
            }
            else if (leftPattern.HasValue)
            {
                await SetLedsAndSwallowExceptionsAsync(leftPattern.Value, _rightPattern).ConfigureAwait(false);

                UpdateTimestampOnSetLeds(_cacheLeftProgrammerLedPattern, null, wasAutomaticUpdate);
            }
            else if (rightPattern.HasValue)
            {
                await SetLedsAndSwallowExceptionsAsync(_leftPattern, rightPattern.Value).ConfigureAwait(false);

                UpdateTimestampOnSetLeds(null, _cacheRightProgrammerLedPattern, wasAutomaticUpdate);
            }

            _leftPattern = leftPattern ?? _leftPattern;
            _rightPattern = rightPattern ?? _rightPattern;
        }

        /// <summary>
        /// Separate this out so calling should can call this and then call 
        /// <see cref="NoahlinkWirelessUserInterfaceBase.UpdateTimestampOnSetLeds"/>.
        /// This guarantees we will always update the timestamp even if something changes with the LedInterface.
        /// </summary>
        /// <param name="leftPattern">The new <see cref="LedPattern"/> for the <see cref="Side.Left"/> side.</param>
        /// <param name="rightPattern">The new <see cref="LedPattern"/> for the <see cref="Side.Right"/> side.</param>
        private async Task SetLedsAndSwallowExceptionsAsync(LedPattern leftPattern, LedPattern rightPattern)
        {
            try
            {
                await _ledControl.SetLedsAsync(leftPattern, rightPattern, _cancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (HciTimeoutException e)
            {
                _logger?.Warn($"The NLW2 API timed out attempting to set the LED states to {leftPattern}, {rightPattern}. Swallowing exception. Message: {e.Message}");
            }
            catch (Exception e)
            {
                _logger?.Warn($"The NLW2 API threw exception {e.Message} attempting to set LED states to LED states to {leftPattern}, {rightPattern}. Swallowing exception.");
            }
        }

        /// <summary>
        /// FlashingGreen, SearchingForAids, Connected and Communicating map to Green (the V2 LEDs show
        /// the connection, not the communication, see the base class), Error to Red. Any value not listed throws ArgumentOutOfRangeException before
        /// anything is sent or cached.
        /// </summary>
        private static LedPattern GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(ProgrammerLedPattern state)
        {
            switch (state)
            {
                case ProgrammerLedPattern.Off:
                    return Off;
                case ProgrammerLedPattern.FlashingGreen:
                case ProgrammerLedPattern.Connected:
                case ProgrammerLedPattern.Communicating:
                    return Green;
                case ProgrammerLedPattern.FlashingRed:
                case ProgrammerLedPattern.Error:
                    return Red;
                case ProgrammerLedPattern.FlashingYellow:
                    return Yellow;
                case ProgrammerLedPattern.GreenInGreenOut:
                    return GreenInGreenOut;
                case ProgrammerLedPattern.RedInRedOut:
                    return RedInRedOut;
                case ProgrammerLedPattern.SearchingForAids:
                    return Green;
                case ProgrammerLedPattern.SolidBlinking:
                    return SolidBlinking;
                case ProgrammerLedPattern.Alternating:
                    return Alternating;
                case ProgrammerLedPattern.SlowBlinking:
                    return SlowBlinking;
                case ProgrammerLedPattern.FastBlinking:
                    return FastBlinking;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }
    }
}
