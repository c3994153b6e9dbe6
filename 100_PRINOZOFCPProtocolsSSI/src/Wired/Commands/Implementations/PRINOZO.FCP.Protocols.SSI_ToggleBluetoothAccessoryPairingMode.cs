/*
 * Turns the device's Bluetooth accessory pairing mode on for a timeout, or off, by sending slave
 * command 0x29 with a 16-bit millisecond timeout. The async methods build and send the frame
 * without expecting a response, and the blocking versions run them through AwaitSynchronously.
 * Disabling is done by sending a zero timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;


namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class ToggleBluetoothAccessoryPairingMode : IToggleBluetoothAccessoryPairingMode, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;
        public const byte StartHighSpeedModeSlaveCommandCode = 0x29;
        public async Task EnableBluetoothPairingModeUntilTimeoutAsync(TimeSpan duration)
        {
            // The cast truncates TotalSeconds * 1000 toward zero, so 1.9 ms becomes 1 and 30 s
            // becomes 30000.
            var totalMs = (int)(duration.TotalSeconds * 1000);

            // The frame has two bytes for the timeout, so only 0 to 65535 ms (about 65.5 s) is
            // accepted, and anything outside that throws before a send.
            if (totalMs > UInt16.MaxValue || totalMs < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(duration),
                    "The timeout value cannot be negative or greater than " + UInt16.MaxValue + " milliseconds.");
            }

            var timeoutMsInt = (ushort)totalMs;
            // For 30 s the timeout 30000 (0x7530) gives the frame 29 75 30.
            var toggleCommand = new[] { StartHighSpeedModeSlaveCommandCode, timeoutMsInt.HighByte(), timeoutMsInt.LowByte() };
            await _executor.ExecuteSlaveCommandAsync(toggleCommand, expectResponse: false)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public void EnableBluetoothPairingModeUntilTimeout(TimeSpan duration)
        {
            EnableBluetoothPairingModeUntilTimeoutAsync(duration).AwaitSynchronously();
        }

        public async Task DisableBluetoothPairingModeAsync()
        {
            // This is the same frame as enabling with a zero timeout: 29 00 00. An enable call
            // with a duration under 1 ms truncates to 0 and produces this identical frame.
            var toggleCommand = new[] { StartHighSpeedModeSlaveCommandCode, ((ushort)0).HighByte(), ((ushort)0).LowByte() };
            await _executor.ExecuteSlaveCommandAsync(toggleCommand, expectResponse: false)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public void DisableBluetoothPairingMode()
        {
            DisableBluetoothPairingModeAsync().AwaitSynchronously();
        }
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.ToggleBluetoothPairingMode);
        }
    }
}
