/*
 * Holds application-wide values set at start-up, along with the methods that start tracking and
 * record application, menu, screen and undo or redo events. StartTracking must run after the
 * application values are set, since it copies them into the opening event and sets the
 * DataTrackingActive flag. Undo and redo both go through TrackUndoRedoAdjustments, and the general
 * stats and wizard methods build their key lists at run time instead of naming each key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ProFit.DataTracking.DataTrackingObjects;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the main application (042, outside its commands and directors) records: the
    /// adjustments an undo or redo takes back or brings again, and help opened.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The stack's texts are listed newest first and the index is zero-based, so the items up
        /// to the index are the ones undone.
        /// </summary>
        public static void UndoFittingAdjustment(int indexOfItemToUndo, IList<string> undoRedoTextItems)
        {
            TrackUndoRedoAdjustments(DataTrackingConstants.FEATURE__UNDO, indexOfItemToUndo, undoRedoTextItems);
        }

        public static void RedoFittingAdjustment(int indexOfItemToRedo, IList<string> undoRedoTextItems)
        {
            TrackUndoRedoAdjustments(DataTrackingConstants.FEATURE__REDO, indexOfItemToRedo, undoRedoTextItems);
        }

        public static void TrackHelpLaunched()
        {
            Track(DataTrackingConstants.FEATURE__HELP_LAUNCHED_ONLINE);
        }

        /// <summary>Values the start of the application sets once; the opening event carries them.</summary>
        public static string ApplicationName { get; set; }

        public static string ApplicationVersion { get; set; }

        public static string Locale { get; set; }

        public static string TargetAudience { get; set; }

        public static string UpdaterGUID { get; set; }

        /// <summary>Support settings read from the application's configuration.</summary>
        public static bool OutputInstrument { get; set; }

        public static bool WriteToConsole { get; set; }

        /// <summary>
        /// Records whether usage is tracked and, when it is, the opening of the application.
        /// </summary>
        public static void StartTracking(bool trackingUsage, Action<string> log)
        {
            // The flag is set before the early return, so turning tracking off also clears a flag
            // left on by an earlier call.
            DataTrackingActive = trackingUsage;
            if (!trackingUsage)
            {
                return;
            }

            // A null log skips the message, and a null name or version simply drops out of the
            // concatenated text.
            log?.Invoke("Data tracking started for " + ApplicationName + " " + ApplicationVersion);
            // Values not yet set are sent as null, so ApplicationName and the others must be
            // assigned before this call to appear in the opening event.
            Track(DataTrackingConstants.FEATURE__APPLICATION_OPENED,
                ("Application", ApplicationName), ("Version", ApplicationVersion), ("Locale", Locale),
                ("Target Audience", TargetAudience), ("Updater", UpdaterGUID));
        }

        public static void TrackApplicationClosed()
        {
            Track(DataTrackingConstants.FEATURE__APPLICATION_CLOSED);
        }

        public static void MenuItemClicked(string menuItem)
        {
            Track(DataTrackingConstants.FEATURE__MENU_ITEM_CLICKED, (DataTrackingConstants.KEY__MENU_ITEM_CLICKED, menuItem));
        }

        public static void ScreenVisited(string screen)
        {
            Track(DataTrackingConstants.FEATURE__SCREEN_VISITED, (DataTrackingConstants.KEY__SCREEN_VISITED, screen));
        }

        public static void SessionConnectSessionLoaded(string sessionDate)
        {
            Track(DataTrackingConstants.VALUE__SESSION_CONNECT_CONNECT, (DataTrackingConstants.KEY__SESSION_CONNECT_RETRIEVE, sessionDate));
        }

        public static void SpeechMappingRealTimeCurvesCaptured(string captureType)
        {
            Track(DataTrackingConstants.FEATURE__SPEECH_MAPPING_REAL_TIME_CURVES_CAPTURED, (DataTrackingConstants.KEY__SPEECH_MAPPING_REAL_TIME_CAPTURE_TYPE, captureType));
        }

        /// <summary>Every value of the snapshot, under its property name.</summary>
        public static void TrackGeneralStats(IGeneralStatsData generalStatsData)
        {
            // Only properties declared on IGeneralStatsData itself are read, not extra ones on the
            // implementing type; a null property value becomes an empty string, and numbers and
            // dates use the invariant culture. Reflection does not promise an order, so the keys
            // may come out in any order.
            Track(DataTrackingConstants.FEATURE__GENERAL_STATS, typeof(IGeneralStatsData).GetProperties()
                .Select(property => (property.Name, Convert.ToString(property.GetValue(generalStatsData), CultureInfo.InvariantCulture))).ToArray());
        }

        public static void TrackHearingAidLockCodeEntryDialogVisited()
        {
            Track(DataTrackingConstants.FEATURE__HEARING_AID_LOCK_CODE_DISPLAYED);
        }

        public static void TrackInspireOfficeConnection(string officeConnection)
        {
            Track(DataTrackingConstants.FEATURE__INSPIRE_LAUNCH_METHOD, (DataTrackingConstants.KEY__INSPIRE_LAUNCH_METHOD, officeConnection));
        }

        public static void TrackMediaPlayer(MediaPlayerData data)
        {
            Track(DataTrackingConstants.FEATURE__MEDIA_PLAYER,
                (DataTrackingConstants.KEY__MEDIA_PLAYER_TRACK_PLAYED, data.FilePlayed), (DataTrackingConstants.KEY__MEDIA_PLAYER_PLAYED_FROM, data.PlayLocation));
        }

        public static void TrackRealEarMeasurementWizardData(RealEarMeasurmentWizardData data)
        {
            // Module and Result come first, then one pair per action counter, with its key as text
            // and its count as an invariant number, so three counters give five pairs in all.
            Track(DataTrackingConstants.FEATURE__REM_WIZARD, new[] { (DataTrackingConstants.KEY__REM_MODULE, data.Module), (DataTrackingConstants.KEY__REM_RESULT, data.Result) }
                .Concat(data.ActionCounters.Select(counter => (counter.Key.ToString(), counter.Value.ToString(CultureInfo.InvariantCulture)))).ToArray());
        }

        public static void TrackTinnitusPausedOnSessionExitLinkClicked()
        {
            Track(DataTrackingConstants.FEATURE__TINNITUS_PAUSEDATSESSIONEXITMESSAGE_LINKCLICKED);
        }

        public static void TrackUnprogrammedReceiverDialogOpened()
        {
            Track(DataTrackingConstants.FEATURE__UNPROGRAMMED_RECEIVER);
        }

        private static void TrackUndoRedoAdjustments(string feature, int index, IList<string> undoRedoTextItems)
        {
            // Take(index + 1) turns the zero-based index into a count: index 1 over ["Gain +2",
            // "Treble -1", "Bass +1"] records the first two texts, each under the repeated key
            // Adjustment. An index of -1 records nothing, and an index past the end records every
            // item, since Take stops at the list's end.
            Track(feature, undoRedoTextItems.Take(index + 1).Select(text => ("Adjustment", text)).ToArray());
        }
    }
}
