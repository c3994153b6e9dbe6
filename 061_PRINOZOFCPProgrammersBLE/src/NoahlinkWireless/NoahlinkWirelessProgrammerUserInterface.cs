/*
 * Drives the left and right LEDs of a Noahlink Wireless through an ILedControl. A request for one
 * side is mapped from ProgrammerLedPattern to the SDK's LedPattern and stored in a cache field. It
 * is then sent together with the other side's last sent pattern, because SetLeds always takes both
 * sides. After each send, UpdateTimestampOnSetLeds is given the cached pattern of each side that
 * changed. Failures while setting LEDs are logged and never rethrown.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using System;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase;
    using PRINOZO.FCP.Programmers.UserInterface;

    using Nibelung.CPD;
    using Nibelung.CPD.Device;
    using Nibelung.CPD.Exceptions;

    /// <summary>Plugin Noahlink Wireless user interface.</summary>
    public sealed class NoahlinkWirelessProgrammerUserInterface : NoahlinkWirelessUserInterfaceBase
    {
        #region Private Fields

        /// <summary>A ledController instance for setting LED states on the Noahlink.</summary>
        private readonly ILedControl _ledControl;

        /// <summary>Last programmer LED pattern sent for the left.</summary>
        private LedPattern _leftPattern;

        /// <summary>Last programmer LED pattern sent for the right.</summary>
        private LedPattern _rightPattern;

        /// <summary>
        /// Holds the last requested programmer pattern per side for UpdateTimestampOnSetLeds. It is
        /// set before the send, so it keeps the request even when SetLeds failed.
        /// </summary>
        private ProgrammerLedPattern _cacheLeftProgrammerLedPattern;
        private ProgrammerLedPattern _cacheRightProgrammerLedPattern;
        /// <summary>
        /// Optional; when it is null, swallowed LED failures go unlogged.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The LED control is required and is checked for null here; the logger may be left out.
        /// </summary>
        public NoahlinkWirelessProgrammerUserInterface(ILedControl ledControl, ICategorizedLogger logger = null)
        {
            _ledControl = ledControl.ThrowIfNull(nameof(ledControl));
            _logger = logger;
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override Task SetLedStateForSideAsync(
            Side side,
            ProgrammerLedPattern programmerLedPattern,
            bool wasAutomaticUpdate)
        {
            // Only the requested side gets a value. The other side stays null, so its last sent
            // pattern is resent.
            LedPattern? leftLedPattern = null;
            LedPattern? rightLedPattern = null;

            // A side other than Left or Right leaves both values null, so nothing is sent and no
            // timestamp is updated.
            if (side == Side.Left)
            {
                // An unmapped pattern throws here, before the cache field changes.
                leftLedPattern = GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(programmerLedPattern);
                _cacheLeftProgrammerLedPattern = programmerLedPattern;
            }
            else if (side == Side.Right)
            {
                rightLedPattern = GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(programmerLedPattern);
                _cacheRightProgrammerLedPattern = programmerLedPattern;
            }

            SetLedStateForLeftOrRight(leftLedPattern, rightLedPattern, wasAutomaticUpdate);

            // Everything above runs synchronously. A mapping exception is therefore thrown
            // directly to the caller rather than stored in the returned task.
            return Task.CompletedTask;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the LED pattern using <see cref="LedPattern" />. A side without a value keeps its
        /// last sent pattern.
        /// </summary>
        /// <param name="left">The LED state to apply to the left.</param>
        /// <param name="right">The LED state to apply to the right.</param>
        /// <param name="wasAutomaticUpdate">if set to <c>true</c> [was automatic update].</param>
        private void SetLedStateForLeftOrRight(LedPattern? left, LedPattern? right, bool wasAutomaticUpdate = false)
        {
            // SetLedStateForSideAsync supplies only one side, so this branch runs only for a
            // caller that passes both.
            if (left.HasValue && right.HasValue)
            {
                SetLedsAndSwallowExceptions(left.Value, right.Value);
                UpdateTimestampOnSetLeds(_cacheLeftProgrammerLedPattern, _cacheRightProgrammerLedPattern, wasAutomaticUpdate);
            }
            else if (left.HasValue)
            {
                // Example: a left request of FlashingGreen, after right was last sent as
                // OnSolidRed, sends (FlashingGreen, OnSolidRed) and passes only the left cached
                // pattern. Until a side has been set, its stored pattern is the enum's default
                // value.
                SetLedsAndSwallowExceptions(left.Value, _rightPattern);
                UpdateTimestampOnSetLeds(_cacheLeftProgrammerLedPattern, null, wasAutomaticUpdate);
            }
            else if (right.HasValue)
            {
                SetLedsAndSwallowExceptions(_leftPattern, right.Value);
                UpdateTimestampOnSetLeds(null, _cacheRightProgrammerLedPattern, wasAutomaticUpdate);
            }

            // The pattern is stored even if SetLeds failed, because that failure was swallowed. A
            // later call for the other side will resend it.
            _leftPattern = left ?? _leftPattern;
            _rightPattern = right ?? _rightPattern;
        }

        /// <summary>
        /// Catches every exception, so an LED failure never reaches the caller. HCI timeouts get
        /// their own log message.
        /// </summary>
        private void SetLedsAndSwallowExceptions(LedPattern leftPattern, LedPattern rightPattern)
        {
            try
            {
                _ledControl.SetLeds(leftPattern, rightPattern);
            }
            catch (ReSound.Nibelung.HCI.Exceptions.HciTimeoutException e)
            {
                _logger?.Warn($"The NLW1 API timed out attempting to set the LED states to {leftPattern}, {rightPattern}. Swallowing exception. Message: {e.Message}");
            }
            catch (Exception e)
            {
                _logger?.Warn($"The NLW1 API threw exception {e.Message} attempting to set LED states to LED states to {leftPattern}, {rightPattern}. Swallowing exception.");
            }
        }


        /// <summary>Gets the Noahlink Wireless SDK LED pattern from the programmer LED pattern.</summary>
        /// <param name="state">The state.</param>
        /// <returns>Valid <see cref="LedPattern" />.</returns>
        private static LedPattern GetNoahlinkWirelessLedPatternFromProgrammerLedPattern(
            ProgrammerLedPattern state)
        {
            // Each programmer pattern maps to the SDK pattern of the same name.
            switch (state)
            {
                case ProgrammerLedPattern.Off:
                    return LedPattern.Off;
                case ProgrammerLedPattern.OnSolidAmber:
                    return LedPattern.OnSolidAmber;
                case ProgrammerLedPattern.OnSolidUniversal:
                    return LedPattern.OnSolidUniversal;
                case ProgrammerLedPattern.OnSolidGreen:
                    return LedPattern.OnSolidGreen;
                case ProgrammerLedPattern.OnSolidRed:
                    return LedPattern.OnSolidRed;
                case ProgrammerLedPattern.FlashingAmber:
                    return LedPattern.FlashingAmber;
                case ProgrammerLedPattern.FlashingUniversal:
                    return LedPattern.FlashingUniversal;
                case ProgrammerLedPattern.FlashingGreen:
                    return LedPattern.FlashingGreen;
                case ProgrammerLedPattern.FlashingToneSearch:
                    return LedPattern.FlashingToneSearch;
                case ProgrammerLedPattern.FlashingBatteryWarning:
                    return LedPattern.FlashingBatteryWarning;
            }

            // Any value without a case, including an undefined enum number, throws.
            throw new ArgumentOutOfRangeException(nameof(state));
        }

        #endregion
    }
}
