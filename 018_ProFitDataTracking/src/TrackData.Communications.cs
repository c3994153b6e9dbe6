/*
 * Records communications events by handing Track a feature constant with key and value pairs, and
 * also gives the tracking log folder. DataTrackingFileLocation calls Directory.CreateDirectory on
 * every read, which creates the folder when it is missing and otherwise returns the existing one.
 * With a null application data directory, the path falls back to "SupportFiles" under the
 * process's current directory.
 */
using System;
using System.Globalization;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.DataTracking.DataTrackingObjects;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the communications parts (111, and the firmware update of 065) record: firmware update progress and
    /// agent states, lost and restored wireless connections, the unprogrammed-receiver dialog, battery voltage, the
    /// tinnitus stimulus pause and long Piccolo responses, each under the feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The folder the log is written to (the support files under the local application data), where the hearing-aid
        /// exception logger puts its files beside it; made when first asked for.
        /// </summary>
        public static string DataTrackingFileLocation =>
            Directory.CreateDirectory(Path.Combine(DataTrackingFileOperations.LocalApplicationDataDirectory ?? string.Empty, "SupportFiles")).FullName;

        /// <summary>
        /// A handled exception of the data tracking parts (018): recorded as an exception not shown to the user.
        /// </summary>
        public static void ExceptionOccured(Exception exception)
        {
            // Handled exceptions reuse UnhandledExceptionOccurred with false as its second
            // argument.
            UnhandledExceptionOccurred(exception, false);
        }

        public static void TrackDfuAgentProgress(Side side, DfuProgress progress, bool succeeded, string feedback = null)
        {
            // Feedback defaults to null and is then passed on as the value of its pair.
            Track(DataTrackingConstants.FEATURE__FFU,
                (DataTrackingConstants.KEY__DFU_SIDE, side.ToString()),
                (DataTrackingConstants.KEY__DFU_PROGRESS_CHECKPOINT, progress.ToString()),
                (DataTrackingConstants.KEY__DFU_PROGRESS_SUCCEEDED, succeeded.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__DFU_PROGRESS_FEEDBACK, feedback));
        }

        public static void TrackDfuAgentStateChanges(Side side, DfuStatesV1 state, DfuErrors error)
        {
            // The side goes in twice, as the value of the status-changed key and under the side
            // key, with state and error by their enum names.
            Track(DataTrackingConstants.FEATURE__FFU,
                (DataTrackingConstants.KEY__DFU_AGENT_STATUS_CHANGED, side.ToString()),
                (DataTrackingConstants.KEY__DFU_SIDE, side.ToString()),
                (DataTrackingConstants.KEY__DFU_AGENT_STATE, state.ToString()),
                (DataTrackingConstants.KEY__DFU_AGENT_ERROR_CODE, error.ToString()));
        }

        public static void TrackDfuExceptionRecordsFromAidOnFailureToStartOrConfirmTargetImage(Side side, DfuStatesV1 state, DfuErrors error, IHearingAidExceptionLog exceptionLog)
        {
            // With a null exception log, or null parts in it, the null-conditional reads give null
            // values instead of throwing. The BLE fault log is already text and goes in as it is.
            Track(DataTrackingConstants.FEATURE__FFU,
                (DataTrackingConstants.KEY__DFU_SIDE, side.ToString()),
                (DataTrackingConstants.KEY__DFU_AGENT_STATE, state.ToString()),
                (DataTrackingConstants.KEY__DFU_AGENT_ERROR_CODE, error.ToString()),
                (DataTrackingConstants.KEY__DFU_EXCEPTION, exceptionLog?.MostRecentException?.ToString()),
                (DataTrackingConstants.KEY__DFU_LOGFILE_EXCEPTIONS, exceptionLog?.ExceptionLog?.ToString()),
                (DataTrackingConstants.KEY__DFU_LOGFILE_TRACE, exceptionLog?.ExceptionTrace?.ToString()),
                (DataTrackingConstants.KEY__DFU_BLE_FAULT_LOG_AS_BASE_64, exceptionLog?.BleFaultLogAsABase64String));
        }

        public static void TrackBleAidConnectionDropped(Side side)
        {
            // The lost key always carries "True"; the reconnect event below carries the outage
            // length instead.
            Track(DataTrackingConstants.FEATURE__FITTING_BLE_CONNECTION,
                (DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_LOST, true.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_SIDE, side.ToString()));
        }

        public static void TrackBleAidConnectionReconnected(int disconnectDurationInSeconds, Side side)
        {
            Track(DataTrackingConstants.FEATURE__FITTING_BLE_CONNECTION,
                (DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_RECONNECT_DURATION, disconnectDurationInSeconds.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_SIDE, side.ToString()));
        }

        public static void TrackBleAidConnectionDialog(bool retry, int disconnectDurationInSeconds, Side side)
        {
            // The response picks the key and the outage length is the value: a retry after 12
            // seconds gives the retry key with "12", and a cancel gives the cancel key.
            Track(DataTrackingConstants.FEATURE__FITTING_BLE_CONNECTION,
                (retry ? DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_PROMPT_RESPONSE_RETRY : DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_PROMPT_RESPONSE_CANCEL,
                    disconnectDurationInSeconds.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FITTING_BLE_CONNECTION_SIDE, side.ToString()));
        }

        public static void TrackUnprogrammedReceiverSerialNumber(string serialNumber)
        {
            // The serial number is recorded as given, under the same feature as the dialog's power
            // choice and result.
            Track(DataTrackingConstants.FEATURE__UNPROGRAMMED_RECEIVER, (DataTrackingConstants.KEY__DIALOG_UNPROGRAMMED_AID_SERIAL_NUMBER, serialNumber));
        }

        public static void TrackUnprogrammedReceiverDialogPowerSelected(ReceiverPowerLevel power, CustomCasedReceiverModel model)
        {
            // Power level and receiver model are recorded by their enum names.
            Track(DataTrackingConstants.FEATURE__UNPROGRAMMED_RECEIVER,
                (DataTrackingConstants.KEY__DIALOG_UNPROGRAMMED_RECEIVER_POWER, power.ToString()),
                (DataTrackingConstants.KEY__DIALOG_UNPROGRAMMED_RECEIVER_MODEL, model.ToString()));
        }

        public static void TrackUnprogrammedReceiverDialogResult(string result)
        {
            Track(DataTrackingConstants.FEATURE__UNPROGRAMMED_RECEIVER, (DataTrackingConstants.KEY__DIALOG_UNPROGRAMMED_RECEIVER_RESULT, result));
        }

        public static void TrackBatteryVoltage(Side side, string batterySummary)
        {
            // Voltage goes under the session start feature; Side.Left picks the left key and any
            // other side the right key.
            Track(DataTrackingConstants.FEATURE__FITTING_SESSION_START,
                (side == Side.Left ? DataTrackingConstants.KEY__FITTING_DATA_LEFT_BATTERY_VOLTAGE_DATA : DataTrackingConstants.KEY__FITTING_DATA_RIGHT_BATTERY_VOLTAGE_DATA, batterySummary));
        }

        public static void TinnitusStimulusPausing(bool isPaused)
        {
            // Recorded as "True" when paused and "False" otherwise.
            Track(DataTrackingConstants.FEATURE__TINNITUS, (DataTrackingConstants.KEY__TINNITUS_STIMULUS_PAUSED, isPaused.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackPiccoloResponseLongTimeoutDurationExceeded(string side)
        {
            // The side arrives as text and is recorded unchanged.
            Track(DataTrackingConstants.FEATURE__PICCOLO_PROTOCOL_COMMUNICATION, (DataTrackingConstants.KEY__PICCOLO_LONGTIMEOUTDURATIONEXCEEDED, side));
        }
    }
}
