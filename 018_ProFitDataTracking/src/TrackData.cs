using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ProFit.DataTracking
{
    /// <summary>
    /// Records usage events in the data tracking log: each event is one XML line (the feature, the
    /// time and its values) handed to one shared queue, which writes it in the background.
    /// Holds the events the framework parts record; the other callers' events join it here.
    /// </summary>
    public static partial class TrackData
    {
        private static readonly object QueueLock = new object();
        private static DataTrackingQueue _queue;

        /// <summary>
        /// Whether the log is written as plain XML (a support setting); otherwise it is encrypted.
        /// </summary>
        public static bool DecryptOutput { get; set; }

        private static DataTrackingQueue Queue
        {
            get
            {
                lock (QueueLock)
                {
                    if (_queue == null)
                    {
                        _queue = new DataTrackingQueue();
                        _queue.StartProcessing();
                    }

                    return _queue;
                }
            }
        }

        /// <summary>
        /// Whether usage events are recorded; callers that gather their values first ask it.
        /// </summary>
        public static bool DataTrackingActive { get; set; } = true;

        public static void TrackGenericDictionary(string feature, Dictionary<string, string> values)
        {
            Track(feature, values.Select(v => (v.Key, v.Value)).ToArray());
        }

        public static void TrackGenericDictionarySingleEntry(string feature, string key, string value)
        {
            Track(feature, (key, value));
        }

        public static void TrackPreferencesCleared()
        {
            Track(DataTrackingConstants.FEATURE__PREFERENCESCLEARED);
        }

        public static void UnhandledExceptionOccurred(Exception exception, bool shownToUser)
        {
            Track(DataTrackingConstants.FEATURE__UNHANDLED_EXCEPTION_OCCURRED,
                (DataTrackingConstants.KEY__EXCEPTION_MESSAGE, exception?.Message),
                ("Shown", shownToUser.ToString(CultureInfo.InvariantCulture)));
        }

        private static void Track(string feature, params (string Key, string Value)[] values)
        {
            var entry = new XElement("Feature",
                new XAttribute("Name", feature),
                new XAttribute("Time", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)),
                values.Select(v => new XElement("Value", new XAttribute("Key", v.Key), v.Value ?? string.Empty)));
            Queue.AddDataTrackingItem(new List<string> { entry.ToString(SaveOptions.DisableFormatting) });
        }
    }
}
