/*
 * Switches DSP memory access on or off with jump-ROM commands and checks the outcome against the
 * last recorded device status. Each jump-ROM command stops DSP processing, enables the software
 * breakpoint, sends the 0x4A command with its operand, polls the status until the breakpoint is
 * reported hit, and then disables the breakpoint again. All work runs on the device task queue.
 * Any mismatch between the requested and the reported state raises InvalidDataException.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Protocols.Commands;

    public class EzairoSecurityModeCommand : IDspSecurityModeCommand
    {
        private const byte ExecuteJumpRomCommandCode = 0x4A;

        private const uint JumpRomUnlockCommandCode = 0b_11_0000_0000_0000_0000;

        private const uint JumpRomWipeAndUnlockCommandCode = 0b_100_0000_0000_0000_0110;

        private const uint JumpRomLockCommandCode = 0b_1001_0000_0000_0000_0000;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly IEzairoDeviceConnection _connection;

        [NeedsDependency]
        private readonly IEzairoStatusCommand _statusCommand;

        [NeedsDependency]
        private readonly IDspRunningStatusToggle _runCommand;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Drives the polling in WaitOnJumpRomCommand and defaults to RetryService.Common when none
        /// is given.
        /// </summary>
        private readonly IRetryService _retry;

        public EzairoSecurityModeCommand(IRetryService retry = null)
        {
            this._retry = retry ?? RetryService.Common;
        }

        /// <summary>
        /// Taken from the status command's last recorded status rather than from a new device read.
        /// </summary>
        public bool IsMemoryAccessAllowed => this._statusCommand.GetLastStatus().IsMemoryAccessAllowed;

        public Task AllowMemoryAccessAsync(bool allow)
        {
            return this._deviceQueue.RunTaskAsync(() =>
            {
                // Nothing is sent when the last status already matches the request, so repeated
                // calls cost no device traffic.
                if (this._statusCommand.GetLastStatus().IsMemoryAccessAllowed == allow)
                {
                    return;
                }

                if (allow)
                {
                    this.ExecuteJumpRomCommand(JumpRomUnlockCommandCode);
                    // If the plain unlock leaves memory locked, the wipe-and-unlock operand is
                    // tried as a second attempt.
                    if (!this._statusCommand.GetLastStatus().IsMemoryAccessAllowed)
                    {
                        this.ExecuteJumpRomCommand(JumpRomWipeAndUnlockCommandCode);
                    }
                }
                else
                {
                    this.ExecuteJumpRomCommand(JumpRomLockCommandCode);
                }

                // One final check covers both branches, so a failed lock or two failed unlock
                // attempts end here with an exception.
                if (this._statusCommand.GetLastStatus().IsMemoryAccessAllowed != allow)
                {
                    string action = allow ? "enable" : "disable";
                    throw new InvalidDataException($"Attempted to {action} DSP memory access, but the DSP response indicates the attempt failed.");
                }

                this._logger.Debug($"Set AllowMemoryAccess to {allow}.");
            });
        }

        private void ExecuteJumpRomCommand(uint instruction)
        {
            // Processing is stopped first and is not restarted in this method; callers that need
            // it running must enable it afterwards.
            this._runCommand.DisableProcessingAsync().AwaitSynchronously();
            this.EnableSoftwareBreakpoint(true);

            // The command is the 0x4A code followed by the operand as converted by
            // To24BitBigEndianInt.
            byte[] commandBytes = new[] { ExecuteJumpRomCommandCode }.Concat(instruction.To24BitBigEndianInt());

            this.WaitOnJumpRomCommand(commandBytes);
            this.EnableSoftwareBreakpoint(false);
        }

        private void WaitOnJumpRomCommand(byte[] jumpRomCommandBytes)
        {
            this._connection.Send(jumpRomCommandBytes);

            bool CommandCompleted()
            {
                return this._connection.ReceiveEzairoStatus().IsSoftwareBreakpointHit;
            }

            // Polls by reading a fresh status each attempt, passing uint.MaxValue and a 500 ms
            // interval to the retry service.
            this._retry.Attempt(CommandCompleted, uint.MaxValue, TimeSpan.FromMilliseconds(500));
        }

        private void EnableSoftwareBreakpoint(bool enable)
        {
            // The second byte selects the state: 4B 01 00 enables the breakpoint and 4B 00 00
            // disables it.
            byte[] command = enable ? new byte[] { 0x4B, 0x01, 0x00 } : new byte[] { 0x4B, 0x00, 0x00 };
            // The status returned by the send is checked, so a breakpoint that did not change
            // state stops the sequence with an exception.
            if (this._connection.SendEzairoCommandAndUpdateStatus(command, this._deviceQueue).IsSoftwareBreakpointEnabled != enable)
            {
                string action = enable ? "enable" : "disable";
                throw new InvalidDataException($"Attempted to {action} the DSP software breakpoint, but the DSP response indicates the attempt failed.");
            }
        }
    }
}
