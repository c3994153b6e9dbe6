namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the user-controls configuration (096) records: a function put on or taken off a gesture, and the
    /// demo mode started or stopped, each under a feature named after the action.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackUserControlsAction(string input, string function, string destinationGesture, string sourceGesture) =>
            Track("User Controls Action", ("Input", input), ("Function", function), ("Destination Gesture", destinationGesture), ("Source Gesture", sourceGesture));

        public static void UserControlsStartDemoModeClicked() => Track("User Controls Start Demo Mode Clicked");

        public static void UserControlsStopDemoModeClicked() => Track("User Controls Stop Demo Mode Clicked");
    }
}
