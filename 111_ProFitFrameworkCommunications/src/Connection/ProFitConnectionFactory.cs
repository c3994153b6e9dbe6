/*
 * Wraps an existing wired, remote or BLE device connection in an IProFitDeviceConnection, choosing
 * the concrete wrapper by the runtime type of the device connection. The three public entry points
 * differ only in the flags they pass to one private dispatcher: the wired and minimal wireless
 * variants pass all false, while the fitting variant asks for reinitialization on wireless
 * disconnection timeout and, unless the programmer is a remote connection, for exceptions read
 * from the aid. Each creator builds the wrapper and creates its protocol; for wired and BLE
 * wrappers it then starts a check or signal-strength loop. Any failure goes to HandleException,
 * which logs, disposes both connections and rethrows, while a static helper writes an aid's
 * exception and BLE fault logs.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Device;

namespace ProFit.Framework.Communications.Connection
{
    public class ProFitConnectionFactory : IProFitConnectionFactory
    {
        public Task<IProFitDeviceConnection> CreateProFitWiredConnectionAsync(IWiredDeviceConnection deviceConnection)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            // A null programmer connection is acceptable here because the wired branch of the
            // dispatcher never reads it, and all four flags are false.
            return CreateProFitConnectionAsync(null, deviceConnection, false, false, false, false);
        }

        public Task<IProFitDeviceConnection> CreateMinimalProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection)
        {
            bleDeviceConnection.ThrowIfNull(nameof(bleDeviceConnection));
            // The programmer connection is null-checked later, in the dispatcher's BLE branch; all
            // flags are false, so no aid exceptions are fetched and no reinitialization on
            // disconnection timeout is requested.
            return CreateProFitConnectionAsync(programmerConnection, bleDeviceConnection, false, false, false, false);
        }

        public Task<IProFitDeviceConnection> CreateFittingProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection, bool useBleE2eScatternetDisableIfSupported = false)
        {
            bleDeviceConnection.ThrowIfNull(nameof(bleDeviceConnection));
            // Only a ProFitRemoteDeviceConnection programmer skips fetching aid exceptions; any
            // other programmer, including null, gets true.
            var getExceptionsFromWirelessAid = !(programmerConnection is ProFitRemoteDeviceConnection);
            // Reinitialization on disconnection timeout is on and exiting programming mode on
            // inactivity is off for fitting connections.
            return CreateProFitConnectionAsync(programmerConnection, bleDeviceConnection, getExceptionsFromWirelessAid, true, false, useBleE2eScatternetDisableIfSupported);
        }

        /// <summary>
        /// Matches HandleException's signature so each creator receives its failure handling as a
        /// callback.
        /// </summary>
        private delegate void ConnectionFactoryExceptionHandler(ExceptionDispatchInfo ex, IProFitDeviceConnection proFitConnection, IDeviceConnection dormerex2Connection);

        private void HandleException(ExceptionDispatchInfo ex, IProFitDeviceConnection proFitConnection, IDeviceConnection dormerex2Connection)
        {
            // The wrapper is null when its constructor threw, so the interface name stands in for
            // the type in the log message.
            var connectionTypeName = proFitConnection?.GetType().Name ?? nameof(IProFitDeviceConnection);

            Logger.Common().Error(nameof(ProFitConnectionFactory),
                FormattableString.Invariant($"An exception occurred creating the {connectionTypeName} for address {dormerex2Connection.DeviceAddress} on the {dormerex2Connection.Side} side"), ex.SourceException);
            proFitConnection?.Dispose();
            dormerex2Connection?.Dispose();
            // ExceptionDispatchInfo.Throw always throws and keeps the original stack trace, so the
            // return after each creator's catch block is reached only on success.
            ex.Throw();
        }

        /// <summary>
        /// Every caller passes all arguments, so the default values here never take effect.
        /// </summary>
        private async Task<IProFitDeviceConnection> CreateProFitConnectionAsync(IProgrammerConnection programmerConnection, IDeviceConnection deviceConnection, bool getExceptionsFromWirelessAid, bool reinitializeDeviceOnWirelessDisconnectionTimeout = true, bool exitProgrammingModeOnWirelessInactivityTimeout = false, bool useBleE2eScatternetDisableIfSupported = false)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));

            IProFitDeviceConnection proFitConnection = null;

            // The first matching interface wins, so an object implementing more than one of these
            // goes to the earliest branch.
            if (deviceConnection is IWiredDeviceConnection wiredConnection)
            {
                proFitConnection = await CreateWiredDeviceConnectionAsync(wiredConnection, HandleException).ConfigureAwait(false);
            }
            else if (deviceConnection is IRemoteDeviceConnection remoteConnectionWrapper)
            {
                proFitConnection = await CreateRemoteDeviceConnectionAsync(remoteConnectionWrapper, HandleException).ConfigureAwait(false);
            }
            else if (deviceConnection is IBleDeviceConnection bleConnection)
            {
                // A programmer connection is required only for BLE; the wired and remote branches
                // ignore it.
                programmerConnection.ThrowIfNull(nameof(programmerConnection));

                proFitConnection = await CreateBluetoothDeviceConnectionAsync(programmerConnection, bleConnection, getExceptionsFromWirelessAid, reinitializeDeviceOnWirelessDisconnectionTimeout, exitProgrammingModeOnWirelessInactivityTimeout, useBleE2eScatternetDisableIfSupported, HandleException).ConfigureAwait(false);
            }
            else
            {
                // Nothing has been created yet on this path, so there is nothing to dispose before
                // throwing.
                throw new NotImplementedException(FormattableString.Invariant($"The connection factory does now have a way to create an instance of {nameof(IProFitDeviceConnection)} for {deviceConnection.GetType().Name}"));
            }

            return proFitConnection;
        }

        private async Task<IProFitWiredDeviceConnection> CreateWiredDeviceConnectionAsync(IWiredDeviceConnection deviceConnection, ConnectionFactoryExceptionHandler handler)
        {
            ProFitWiredConnection connection = null;

            try
            {
                // The polling interval comes from application configuration.
                connection = new ProFitWiredConnection(deviceConnection, AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs);
                await connection.CreateProtocolAsync(null).ConfigureAwait(false);
                // The check loop starts only after protocol creation succeeds, so a failed
                // creation never leaves a loop running on a wrapper that the handler then
                // disposes.
                connection.StartConnectionCheckLoop();
            }
            catch (Exception ex)
            {
                // The connection may still be null here if the constructor itself threw.
                handler(ExceptionDispatchInfo.Capture(ex), connection, deviceConnection);
            }

            return connection;
        }

        private async Task<IProFitDeviceConnection> CreateRemoteDeviceConnectionAsync(IRemoteDeviceConnection remoteDeviceConnection, ConnectionFactoryExceptionHandler handler)
        {
            ProFitRemoteDeviceConnection connection = null;
            try
            {
                // No factory overrides are given, and no loop is started for remote wrappers after
                // protocol creation.
                connection = new ProFitRemoteDeviceConnection(remoteDeviceConnection, null, null);
                await connection.CreateProtocolAsync(false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                handler(ExceptionDispatchInfo.Capture(ex), connection, remoteDeviceConnection);
            }

            return connection;
        }

        private async Task<IProFitDeviceConnection> CreateBluetoothDeviceConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection, bool getExceptionsFromWirelessAid, bool reinitializeDeviceOnWirelessDisconnectionTimeout, bool exitProgrammingModeOnWirelessInactivityTimeout, bool useBleE2eScatternetDisableIfSupported, ConnectionFactoryExceptionHandler handler)
        {
            // A programmer that is not an IBleProgrammerConnection becomes null here and is passed
            // to the constructor as null.
            var bluetoothProgrammerConnection = programmerConnection as IBleProgrammerConnection;
            ProFitBluetoothConnection proFitBleConnection = null;
            try
            {
                // ZenvaTec programmers get their own wrapper subclass, whose constructor takes no
                // scatternet flag.
                if (bluetoothProgrammerConnection is ZenvaTecProgrammerConnection)
                {
                    proFitBleConnection = new ProFitZenvaTecDeviceConnection(bluetoothProgrammerConnection, bleDeviceConnection, reinitializeDeviceOnWirelessDisconnectionTimeout, exitProgrammingModeOnWirelessInactivityTimeout, null, null);
                }
                else
                {
                    proFitBleConnection = new ProFitBluetoothConnection(bluetoothProgrammerConnection, bleDeviceConnection, reinitializeDeviceOnWirelessDisconnectionTimeout, exitProgrammingModeOnWirelessInactivityTimeout, null, null, useBleE2eScatternetDisableIfSupported);
                }

                await proFitBleConnection.CreateProtocolAsync(getExceptionsFromWirelessAid).ConfigureAwait(false);
                // The signal-strength loop starts only once the protocol exists.
                proFitBleConnection.StartSignalStrengthLoop();
            }
            catch (Exception ex)
            {
                handler(ExceptionDispatchInfo.Capture(ex), proFitBleConnection, bleDeviceConnection);
            }

            return proFitBleConnection;
        }

        /// <summary>
        /// Returns at once when there is no exception log; otherwise the exception-log part and the
        /// BLE fault part run independently, so a fault log is written even when the record count
        /// is zero.
        /// </summary>
        internal static void LogHearingAidExceptionsAsync(string deviceIdentifier, IHearingAidExceptionLog haExceptionLog, IAfsReadBleFaultLogV1BaseResponse bleFaultLog, ICategorizedLogger categorizedLogger)
        {
            if (haExceptionLog == null)
            {
                return;
            }

            // RecordsRead decides whether the warning is written; the message below counts frames
            // instead.
            var exceptionCount = haExceptionLog.ExceptionLog.RecordsRead;

            if (exceptionCount > 0)
            {
                // For example, 1 gives "1 ExLog entry" and 3 gives "3 ExLog entries".
                var entryOrEntries = exceptionCount == 1 ? "entry" : "entries";

                // Nothing is logged inside the block; only opening and disposing it with the
                // summary string has an effect.
                using (categorizedLogger.CreateBlock(LogLevel.Warn, $"{exceptionCount} ExLog {entryOrEntries} detected for {deviceIdentifier}.".MakeSummaryString()))
                {
                }

                var exceptionLogMessage = FormattableString.Invariant($"Detected {haExceptionLog.ExceptionLog.Frames.Count} hearing aid exception(s) for {deviceIdentifier}.{Environment.NewLine}{haExceptionLog.ExceptionLog.AllExceptionRecordsToString()}");

                var (isExceptionThatCausedLastBootLogged, timeOfExceptionThatCausedLastBoot, isEstimatedTimeOfExceptionThatCausedLastBoot) = haExceptionLog.TryGetTimeOfExceptionThatCausedLastBoot();

                if (isExceptionThatCausedLastBootLogged)
                {
                    string timeStamp = $"an unknown time";

                    if (timeOfExceptionThatCausedLastBoot != null)
                    {
                        // A null flag prints "null", true prints "estimated" and false prints
                        // "exact".
                        var estimateOrExact = isEstimatedTimeOfExceptionThatCausedLastBoot is null
                             ? "null"
                             : isEstimatedTimeOfExceptionThatCausedLastBoot.Value
                                ? "estimated"
                                : "exact";

                        timeStamp = $"{timeOfExceptionThatCausedLastBoot} ({estimateOrExact})";
                    }

                    // Takes the boot count of the most recent exception; without one it uses the
                    // aid's current boot count minus one, so a count of 12 reports cycle 11.
                    var aidBootCount = haExceptionLog.MostRecentException?.BootCount ?? (haExceptionLog.AidBootCount - 1);
                    exceptionLogMessage += FormattableString.Invariant($"{Environment.NewLine}The aid last booted due to the exception that occurred at {timeStamp} in boot cycle {aidBootCount}.");
                }

                categorizedLogger.Warn(exceptionLogMessage);
            }

            // The output is the fault response's ToString, then its bytes as space-separated hex,
            // then the base64 string, each on its own line except the last.
            if (haExceptionLog.BleFaultLogAsABase64String != null)
            {
                // Fault output goes to a separate "BLE Fault" category under the same parent
                // logger.
                var bleCategoryLogger = categorizedLogger.ParentLogger.BindCategory("BLE Fault");

                using (bleCategoryLogger.CreateBlock(LogLevel.Warn, ("BLE Fault detected for " + deviceIdentifier).MakeSummaryString()))
                {
                }

                var stringBuilder = new StringBuilder();

                stringBuilder.AppendLine(bleFaultLog.ToString());
                var responseBytes = bleFaultLog.ResponseBytes;
                stringBuilder.AppendLine(responseBytes.ToHexString(" "));

                stringBuilder.Append(haExceptionLog.BleFaultLogAsABase64String);
                bleCategoryLogger.Info(stringBuilder.ToString());
            }
        }
    }
}
