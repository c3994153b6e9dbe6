/*
 * Gathers a hearing aid's uptime, reset count, exception log, exception trace and, on wireless
 * aids, BLE fault log in a single batch through the command processor. The results are wrapped in
 * a HearingAidExceptionLog. ParseHearingAidExceptionLogAsync can also be called directly with
 * responses obtained elsewhere; it builds the log and, if asked, erases only the logs that held
 * data. Erase and clear commands are chosen by two helpers that throw NotSupportedException when
 * the aid offers no matching command. That means a missing erase command can fail a read even when
 * no erase was requested. Each command object is created per call, and the service keeps no state
 * between calls.
 */
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Hearing aid exception log Service for pulling and clearing hearing aid exception logs.
    /// </summary>    
    public class HearingAidExceptionService : IHearingAidExceptionService
    {
        /// <summary>
        /// Decides whether the BLE fault log is required, read and included in the batch.
        /// </summary>
        private readonly bool _isWirelessAid;
        private readonly IPiccoloCommandProcessor _piccoloCommandProcessor;
        private readonly ISysGetUpTimeV1Command _sysGetUpTimeV1Command;
        private readonly ILpiGetParameterByIdCommands _lpiGetParameterByIdCommands;
        private readonly IAfsReadExceptionLogV1Command _afsReadExceptionLogV1Command;
        private readonly IAfsReadBleFaultLogV1Command _afsReadBleFaultLogV1Command;
        private readonly IAfsEraseExceptionLogV1Command _afsEraseExceptionLogV1Command;
        private readonly IAfsClearBleFaultLogV1Command _afsClearBleFaultLogV1Command;
        private readonly IRfClearBleFaultLogV1Command _rfClearBleFaultLogV1Command;
        private readonly IAfsReadExceptionTraceV1Command _afsReadExceptionTraceV1Command;

        public HearingAidExceptionService(bool isWirelessAid,
            IPiccoloCommandProcessor piccoloCommandProcessor,
            ISysGetUpTimeV1Command sysGetUpTimeV1Command,
            ILpiGetParameterByIdCommands lpiGetParameterByIdCommands,
            IAfsReadExceptionLogV1Command readExceptionLogCommand,
            IAfsReadBleFaultLogV1Command readBleFaultLogCommand,
            IAfsEraseExceptionLogV1Command afsEraseExceptionLogV1Command,
            IAfsClearBleFaultLogV1Command afsClearBleFaultLogV1Command,
            IRfClearBleFaultLogV1Command rfClearBleFaultLogV1Command,
            IAfsReadExceptionTraceV1Command afsReadExceptionTraceV1Command
            )
        {
            _isWirelessAid = isWirelessAid;
            _piccoloCommandProcessor = piccoloCommandProcessor.ThrowIfNull(nameof(piccoloCommandProcessor));
            _sysGetUpTimeV1Command = sysGetUpTimeV1Command.ThrowIfNull(nameof(sysGetUpTimeV1Command));
            _lpiGetParameterByIdCommands = lpiGetParameterByIdCommands.ThrowIfNull(nameof(lpiGetParameterByIdCommands));
            _afsReadExceptionLogV1Command = readExceptionLogCommand.ThrowIfNull(nameof(readExceptionLogCommand));
            _afsReadBleFaultLogV1Command = readBleFaultLogCommand.ThrowIfNull(nameof(readBleFaultLogCommand));
            _afsEraseExceptionLogV1Command = afsEraseExceptionLogV1Command.ThrowIfNull(nameof(afsEraseExceptionLogV1Command));
            _afsClearBleFaultLogV1Command = afsClearBleFaultLogV1Command.ThrowIfNull(nameof(afsClearBleFaultLogV1Command));
            _rfClearBleFaultLogV1Command = rfClearBleFaultLogV1Command.ThrowIfNull(nameof(rfClearBleFaultLogV1Command));
            _afsReadExceptionTraceV1Command = afsReadExceptionTraceV1Command.ThrowIfNull(nameof(afsReadExceptionTraceV1Command));
        }

        public async Task<IHearingAidExceptionLog> PullExceptionLogFromHearingAidAsync(bool eraseFromAid, CancellationToken cancellationToken = default)
        {
            // Support is checked before any command is built, so an unsupported aid fails without
            // sending anything.
            if (!_afsReadExceptionLogV1Command.IsSupported)
                throw new System.NotSupportedException("No exception log read commands are supported.");

            if (_isWirelessAid && !_afsReadBleFaultLogV1Command.IsSupported)
                throw new System.NotSupportedException("No BLE fault log read commands are supported.");

            IPiccoloCommand<TimeSpan> sysGetUpTimeCommand = _sysGetUpTimeV1Command.CreateCommand();
            IPiccoloCommand<int> getBootCountByIdCommand = _lpiGetParameterByIdCommands.CreateGetParameterByIdAsIntCommand((int)eAidLpiV1ParameterId.OptionalNumberOfResetsSinceFactoryFit, 5);
            IPiccoloCommand<IAfsReadExceptionLogV1BaseResponse> afsReadExceptionLogCommand = _afsReadExceptionLogV1Command.CreateCommand(0, 0);
            IPiccoloCommand<IAfsReadExceptionTraceV1BaseResponse> afsReadExceptionTraceCommand = _afsReadExceptionTraceV1Command.CreateCommand(0, 0);
            // Stays null on a wired aid, and that null is still placed in the command list below.
            IPiccoloCommand<IAfsReadBleFaultLogV1BaseResponse>? readBleFaultLogCommand = null;
            if (_isWirelessAid)
            {
                readBleFaultLogCommand = _afsReadBleFaultLogV1Command.CreateCommand(0, 0);
            }
            var commands = new List<IPiccoloCommand>
            {
                sysGetUpTimeCommand,
                getBootCountByIdCommand,
                afsReadExceptionLogCommand,
                afsReadExceptionTraceCommand,
                readBleFaultLogCommand,
            };
            // Taken just before the batch runs, so that this time and the uptime returned in the
            // same batch line up for the exception-time estimate in HearingAidExceptionLog.
            var timeExceptionLogWasRead = DateTimeOffset.Now;
            var responses = await _piccoloCommandProcessor.ExecuteOptionalCommandsAsync(commands, cancellationToken).ConfigureAwait(false);
            var aidUptime = responses.GetCommandResponse(sysGetUpTimeCommand);
            var bootCountFromAid = responses.GetCommandResponse(getBootCountByIdCommand);
            var exceptionLog = responses.GetCommandResponse(afsReadExceptionLogCommand);
            var exceptionTrace = responses.GetCommandResponse(afsReadExceptionTraceCommand);
            // The result of the try-get is ignored; a fault log that was not read is expected to
            // reach Parse as null, which Parse treats as no fault log.
            responses.TryGetCommandResponse(readBleFaultLogCommand, out var bleFaultLog);

            return await ParseHearingAidExceptionLogAsync(exceptionLog, bleFaultLog, timeExceptionLogWasRead, bootCountFromAid, aidUptime, eraseFromAid, exceptionTrace, cancellationToken)
                                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Erase commands are collected only for logs that contain data. Because the helpers throw
        /// when no command exists, this method can throw even when eraseFromAid is false.
        /// </summary>
        public async Task<IHearingAidExceptionLog> ParseHearingAidExceptionLogAsync(
            IAfsReadExceptionLogV1BaseResponse exceptionLog,
            IAfsReadBleFaultLogV1BaseResponse? bleFaultLog,
            DateTimeOffset timeExceptionLogWasRead,
            int aidBootCount,
            TimeSpan aidUptime,
            bool eraseFromAid,
            IAfsReadExceptionTraceV1BaseResponse exceptionTrace,
            CancellationToken cancellationToken = default)
        {
            exceptionLog.ThrowIfNull(nameof(exceptionLog));
            var eraseLogCommands = new List<IPiccoloCommand>();

            if (exceptionLog.RecordsRead > 0)
            {
                AddSupportedEraseExceptionLogCommandTo(eraseLogCommands);
            }

            string? faultLog = null;
            // A response that converts to a no-fault-log response is treated as empty, so nothing
            // is encoded and no clear command is queued.
            if (bleFaultLog is not null && bleFaultLog.ToNoFaultLogResponse() is null)
            {
                // The first 3 response bytes are dropped before encoding. For example, 5 response
                // bytes leave 2 bytes, which encode to a 4-character base-64 string.
                faultLog = System.Convert.ToBase64String([.. bleFaultLog.ResponseBytes.Skip(3)]);
                AddSupportedClearBleFaultLogCommandTo(eraseLogCommands);
            }

            // The result is built before any erase, so the returned data is complete even if the
            // erase later fails.
            var hearingAidExceptionLog = new HearingAidExceptionLog(exceptionLog, faultLog, timeExceptionLogWasRead, aidBootCount, aidUptime, exceptionTrace);

            if (eraseFromAid) await EraseHearingAidExceptionLogAsync(eraseLogCommands, cancellationToken).ConfigureAwait(false);

            return hearingAidExceptionLog;
        }

        /// <summary>
        /// Queues both the exception log erase and the BLE fault log clear without checking
        /// _isWirelessAid or whether either log holds data. It throws if either command type is
        /// unsupported.
        /// </summary>
        public Task EraseHearingAidExceptionLogAsync(CancellationToken cancellationToken = default)
        {
            var eraseLogCommands = new List<IPiccoloCommand>();
            AddSupportedEraseExceptionLogCommandTo(eraseLogCommands);
            AddSupportedClearBleFaultLogCommandTo(eraseLogCommands);
            return EraseHearingAidExceptionLogAsync(eraseLogCommands, cancellationToken);
        }

        private Task EraseHearingAidExceptionLogAsync(List<IPiccoloCommand> eraseLogCommands, CancellationToken cancellationToken = default)
        {
            // An empty list skips the command processor entirely and returns an already completed
            // task.
            if (eraseLogCommands.Count > 0)
            {
                return _piccoloCommandProcessor.ExecuteOptionalCommandsAsync(eraseLogCommands, cancellationToken);
            }

            return Task.CompletedTask;
        }

        private void AddSupportedEraseExceptionLogCommandTo(List<IPiccoloCommand> eraseLogCommands)
        {
            if (_afsEraseExceptionLogV1Command.IsSupported)
            {
                eraseLogCommands.Add(_afsEraseExceptionLogV1Command.CreateCommand());
            }
            else
            {
                throw new System.NotSupportedException("No exception log erase commands are supported.");
            }
        }

        /// <summary>
        /// The AFS clear command is preferred, and the RF command is used only when the AFS one is
        /// unsupported.
        /// </summary>
        private void AddSupportedClearBleFaultLogCommandTo(List<IPiccoloCommand> eraseLogCommands)
        {
            if (_afsClearBleFaultLogV1Command.IsSupported)
            {
                eraseLogCommands.Add(_afsClearBleFaultLogV1Command.CreateCommand());
            }
            else if (_rfClearBleFaultLogV1Command.IsSupported)
            {
                eraseLogCommands.Add(_rfClearBleFaultLogV1Command.CreateCommand());
            }
            else
            {
                throw new System.NotSupportedException("No BLE fault log clear commands are supported.");
            }
        }
    }
}

#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
