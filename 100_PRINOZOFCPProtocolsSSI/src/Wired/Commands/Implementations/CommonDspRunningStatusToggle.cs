/*
 * Turns the device's digital signal processing on or off. It sends the command code, 6 by default,
 * followed by 1 or 0, and records the new state in the inherited status bit 0x100. Both operations
 * run inside a delegate handed to the injected device task queue. The status bit is set only after
 * the synchronous slave command returns without throwing.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonDspRunningStatusToggle : DspRunningStatusBufferFlag, IDspRunningStatusToggle
    {
        private readonly byte _enableDspSlaveCommandCode;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// 0x100 selects the status bit that IsStatusSet reads and writes for this flag.
        /// </summary>
        public CommonDspRunningStatusToggle(byte commandCode = 6) : base(0x100)
        {
            _enableDspSlaveCommandCode = commandCode;
        }

        public Task EnableProcessingAsync()
        {
            return _deviceQueue.RunTaskAsync(() =>
                {
                    // The command runs synchronously inside the queued delegate, so the order is
                    // send, then record state, then log.
                    _connection.ExecuteSlaveCommand(new[] { _enableDspSlaveCommandCode, (byte)1 }, true);
                    IsStatusSet = true;
                    _logger.Debug("Enabled digital signal processing on device.");
                });
        }

        public Task DisableProcessingAsync()
        {
            return _deviceQueue.RunTaskAsync(
                () =>
                    {
                        // The same code as enabling, with 0 as the argument. The bit is cleared
                        // only once the send succeeds.
                        _connection.ExecuteSlaveCommand(new[] { _enableDspSlaveCommandCode, (byte)0 }, true);
                        IsStatusSet = false;
                        _logger.Debug("Disabled digital signal processing on device.");
                    });
        }
    }
}
