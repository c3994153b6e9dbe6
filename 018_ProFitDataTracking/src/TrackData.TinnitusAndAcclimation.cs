using System.Globalization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the tinnitus and gain acclimation views (096) record, each under a feature named after the action
    /// and keys named after the values the callers hand over.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackAutoAccStartSetting(int startingLevel) => Track("Auto Acclimation Start Setting", ("Starting Level", startingLevel.ToString(CultureInfo.InvariantCulture)));

        public static void TrackTinnitusMemoryCopy(int sourceMemory, int targetMemory) => Track("Tinnitus Memory Copy", ("Source Memory", sourceMemory.ToString(CultureInfo.InvariantCulture)), ("Target Memory", targetMemory.ToString(CultureInfo.InvariantCulture)));

        public static void TrackLaunchTinnitusWizardButtonClicked() => Track("Launch Tinnitus Wizard Button Clicked");

        public static void TrackTinnitusTiltDecrease(string side) => Track("Tinnitus Tilt Decrease", ("Side", side));

        public static void TrackTinnitusTiltIncrease(string side) => Track("Tinnitus Tilt Increase", ("Side", side));

        public static void TrackTinnitusPausedOnPageExitLinkClicked() => Track("Tinnitus Paused On Page Exit Link Clicked");

        public static void TrackTinnitusStimulusSelection(string side, string stimulus) => Track("Tinnitus Stimulus Selection", ("Side", side), ("Stimulus", stimulus));
    }
}
