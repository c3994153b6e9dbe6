/*
 * Reports whether the media player's selected audio file has one of two specific media IDs, which
 * the real-time capture graphics use as preconditions. The property checks only the selection,
 * while GetRealTimeCapturePreconditions also requires the player to be playing or paused.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.Main.MediaPlayer;

namespace ProFit.Application.Main.RealTimeCapture
{
    /// <summary>
    /// Helper Methods used by the RTC Graphics for checking preconditions
    /// </summary>
    public static class RealTimeCaptureGraphics
    {
        /// <summary>
        /// True means ISTS File is currently playing
        /// </summary>
        public static bool IsISTSFileCurrentlyPlaying
        {
            get
            {
                // The ID stays unset when no file is selected, so neither comparison below matches
                // and the property returns false.
                string selectedMediaID = string.Empty;
                if (MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile != null)
                {
                    selectedMediaID = MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile.ID;
                }

                // Ordinal, case-sensitive match against either ID, whatever the playback state.
                return (selectedMediaID == "Ishmata_60s_16bit") ||
                    (selectedMediaID == "ISTSCalibration");
            }
        }

        /// <summary>
        /// Returns the RealTimeCaptureConditions
        /// </summary>
        public static RealTimeCaptureConditions GetRealTimeCapturePreconditions()
        {
            string selectedMediaID = string.Empty;
            // The ID is read only while playing or paused, so a selected but stopped file gives
            // all-false conditions.
            if (MediaPlayerManager.Instance.MediaViewModel.MediaPlayer.IsPlayingOrPaused &&
                MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile != null)
            {
                selectedMediaID = MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile.ID;
            }

            // The two IDs differ, so at most one of the first two flags is true; the third
            // argument is always false here.
            return new RealTimeCaptureConditions(
                selectedMediaID == "Ishmata_60s_16bit",
                selectedMediaID == "ISTSCalibration",
                false);
        }
    }
}
