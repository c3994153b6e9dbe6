/*
 * Records speech mapping display settings: view mode and display style strings, which start empty,
 * and five curve visibility flags, which start false.
 */
namespace ProFit.DataTracking.DataTrackingObjects
{
    public class SpeechMappingConfigData
    {
        public SpeechMappingConfigData()
        {
            ViewMode = string.Empty;
            DisplayStyle = string.Empty;
            ShowAudiometricThresholdCurves = false;
            ShowSoftTargetsAndResponseCurves = false;
            ShowAverageTargetsAndResponseCurves = false;
            ShowLoudTargetsAndResponseCurves = false;
            ShowMaxOutputCurves = false;
        }

        public string ViewMode { get; set; }

        public string DisplayStyle { get; set; }

        public bool ShowAudiometricThresholdCurves { get; set; }

        public bool ShowSoftTargetsAndResponseCurves { get; set; }

        public bool ShowAverageTargetsAndResponseCurves { get; set; }

        public bool ShowLoudTargetsAndResponseCurves { get; set; }

        public bool ShowMaxOutputCurves { get; set; }
    }
}
