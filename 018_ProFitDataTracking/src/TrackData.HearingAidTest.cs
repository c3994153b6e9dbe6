namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the hearing-aid test view (096 HearingAidTest) records, under a feature named after the action.
    /// </summary>
    public static partial class TrackData
    {
        public static void HearingAidTestClicked(string testMode) => Track("Hearing Aid Test Clicked", ("Test Mode", testMode));
    }
}
