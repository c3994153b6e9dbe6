/*
 * Reads battery status, the battery usage log and the on-device log directory from one side's
 * hearing aid in a single batch of commands. If the directory lists a fixed log file and the
 * read-log command is supported, it also reads that file's records. Everything gathered is then
 * passed to the exception logger, together with the device's serial number, side and firmware
 * version. Cancellation is checked after each awaited step and ends the task quietly, before
 * anything is logged.
 */
using ProFit.DataTracking;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
    public class TaskWriteSuperDebuggerLogs : CommunicationsTask
    {
        /// <summary>
        /// Receives the collected data at the end of each run; the constructor rejects a null
        /// logger through ThrowIfNull.
        /// </summary>
        private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;

        public TaskWriteSuperDebuggerLogs(Side side,
            IHearingAidExceptionLogger hearingAidExceptionLogger) : base(side)
        {
            _hearingAidExceptionLogger = hearingAidExceptionLogger.ThrowIfNull(nameof(hearingAidExceptionLogger));
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            // Fixed file id, compared against each directory frame and then used to read that
            // file.
            const LogFileIds SuperDebuggerFileId = (LogFileIds)22352;

            var programmingService = taskDataProvider.GetPiccoloProtocolServices(Side).Programming;
            var sysGetBatteryStatusCommand = programmingService.Device.System.GetBatteryStatusV1.CreateCommand();
            var afsReadBatteryUsageLogCommand = programmingService.Afs.ReadBatteryUsageLogV1.CreateCommand((short)0, 0);
            var afsGetDirectoryCommand = programmingService.Afs.GetDirectoryV1.CreateCommand();
            // Responses are looked up by command object rather than by position, so the order in
            // this list does not decide which reply is read.
            var commands = new List<IPiccoloCommand> { sysGetBatteryStatusCommand, afsReadBatteryUsageLogCommand, afsGetDirectoryCommand };

            var responses = await taskDataProvider.GetPiccoloProtocol(Side).GetComponent<IPiccoloCommandProcessor>()
                .ExecuteOptionalCommandsAsync(commands, cancellationToken).ConfigureAwait(false);

            // Returning instead of throwing lets the base wrapper record SuccessfullyCompleted
            // even though nothing was logged.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var batteryStatus = responses.GetCommandResponse(sysGetBatteryStatusCommand);
            var batteryUsageLog = responses.GetCommandResponse(afsReadBatteryUsageLogCommand);

            // Stays null when the directory reply is absent, the file is not listed, or ReadLogV1
            // is unsupported; null is then passed on to the logger as is.
            AfsLogRecords logRecords = null;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (responses.TryGetCommandResponse(afsGetDirectoryCommand, out var getDirectoryResp))
            {
                var afsReadLogCmd = programmingService.Afs.ReadLogV1;
                // Frames that are not log frames give null from AsLogFrame, so the comparison is
                // false for them instead of throwing.
                if (getDirectoryResp.Frames.Any(x => x.AsLogFrame()?.FileId == SuperDebuggerFileId) && afsReadLogCmd.IsSupported)
                {
                    logRecords = await afsReadLogCmd.ReadLogAsync(SuperDebuggerFileId, 0, 0).ConfigureAwait(false);
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var hearingAid = taskDataProvider.GetDeviceModel(Side);
            var identity = hearingAid.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity;

            // The battery level is cast to int for the logger.
            _hearingAidExceptionLogger.LogDeferredHearingAidExceptions(identity.SerialNumber, hearingAid.Side,
                hearingAid.FirmwareVersion, logRecords, batteryUsageLog, (int)batteryStatus.Level);
        }

        public override bool IsWriteTask => false;
    }
}
