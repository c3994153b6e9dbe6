using System.Globalization;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the global views (105) record: a serial number override code entered and the action taken in the
    /// hearing-aid name conflict dialog, each under the feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackSerialNumberOverrideCodeEntered(bool codeEntered)
        {
            Track(DataTrackingConstants.FEATURE__SERIAL_NUMBER_OVERRIDE,
                (DataTrackingConstants.KEY__SERIAL_NUMBER_OVERRIDE_CODE_ENTERED, codeEntered.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackNameConflictAction(FittingSide side, string action)
        {
            Track(DataTrackingConstants.FEATURE__NAMECONFLICT,
                (DataTrackingConstants.KEY__NAMECONFLICT_ACTION, action),
                (DataTrackingConstants.KEY__NAMECONFLICT_SIDE, side.ToString()));
        }
    }
}
