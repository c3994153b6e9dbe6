namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the audiogram editor (105) records: its print button clicked, and notes included
    /// with the audiogram report (recorded only when there are notes), under the features the
    /// constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackAudiogramEditorPrintButton()
        {
            Track(DataTrackingConstants.FEATURE__AUDIOGRAM_EDITOR_PRINT_BUTTON);
        }

        public static void TrackAudiogramEditorPrintNotes(bool notesIncluded)
        {
            if (notesIncluded)
            {
                Track(DataTrackingConstants.FEATURE__AUDIOGRAM_EDITOR_NOTES_WITH_REPORT);
            }
        }
    }
}
