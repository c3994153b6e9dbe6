using ProFit.DataTracking.DataTrackingObjects;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the self check view (096 SelfCheck) records: where a routine was run from and which one.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackSelfCheck(SelfCheckData data) => Track("Self Check", ("Run From", data.RunFrom), ("Routine", data.Routine));
    }
}
