using System;
using System.Globalization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the application controllers (052) record: a dialog view that was shown, with how long it stayed open.
    /// </summary>
    public static partial class TrackData
    {
        public static void DialogVisited(string dialog, DateTime startTime)
        {
            Track(DataTrackingConstants.FEATURE__DIALOG_VISITED,
                (DataTrackingConstants.KEY__DIALOG_VISITED, dialog),
                (DataTrackingConstants.KEY__DIALOG_VISITED_DURATION, (DateTime.Now - startTime).TotalSeconds.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
