/*
 * Starts or stops DSP processing with one-byte commands sent through the queued connection, and
 * confirms each change from the status the device returns. IsDspRunning only reads the last
 * recorded status and logs the value at debug level on every read.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.IO;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Protocols.Commands;

    public class EzairoStartStopCfxCoreCommand : IDspRunningStatusToggle
    {
        private const byte StartCoreCommandCode = 0x47;

        private const byte StopCoreCommandCode = 0x50;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly IEzairoDeviceConnection _connection;

        [NeedsDependency]
        private readonly IEzairoStatusCommand _runningStatus;

        public bool IsDspRunning
        {
            get
            {
                // No command is sent here; the value comes from the status command's last recorded
                // status.
                bool isRunning = this._runningStatus.GetLastStatus().IsDspRunning;
                this._logger.Debug("Get {0}: {1}", nameof(this.IsDspRunning), isRunning);
                return isRunning;
            }
        }

        public Task EnableProcessingAsync()
        {
            return this.StartStopCoreProcessingAsync(true);
        }

        public Task DisableProcessingAsync()
        {
            return this.StartStopCoreProcessingAsync(false);
        }

        private Task StartStopCoreProcessingAsync(bool start)
        {
            return this._deviceQueue.RunTaskAsync(() =>
            {
                // 0x47 starts the core and 0x50 stops it, and no operand follows.
                byte[] command = { start ? StartCoreCommandCode : StopCoreCommandCode };

                // A mismatch between the requested and reported running state throws
                // InvalidDataException, and the success message below is then not logged.
                if (this._connection.SendEzairoCommandAndUpdateStatus(command, this._deviceQueue).IsDspRunning != start)
                {
                    throw new InvalidDataException($"Attempted to set the DSP run state to {start}, but the DSP response indicates the attempt failed.");
                }

                this._logger.Debug("Set {0}: {1}", nameof(this.IsDspRunning), start);
            });
        }
    }
}
