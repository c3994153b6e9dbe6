using System.Globalization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the global views (105 Toast, Navigation, Dialogs) record: the bridge launch, with whether it went
    /// ahead, the selection of a half-baked aid, the workflow started or changed to, the session notes link clicked,
    /// the audiogram conflict answer, the audiogram edit and the use of estimated audiogram data, each under the
    /// feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackBridgeLaunch(bool launched)
        {
            Track(DataTrackingConstants.FEATURE__BRIDGE,
                (DataTrackingConstants.KEY__BRIDGE_INSPIRE_INSTALLED, launched.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackSelectedAidHalfBaked()
        {
            Track(DataTrackingConstants.FEATURE__HALF_BAKED_AID_DETECTED);
        }

        public static void TrackWorkFlowStart(string workflow)
        {
            Track(DataTrackingConstants.FEATURE__WORKFLOW, (DataTrackingConstants.KEY__WORKFLOW_START, workflow));
        }

        public static void TrackWorkFlowChange(string newWorkflow, string currentWorkflow)
        {
            Track(DataTrackingConstants.FEATURE__WORKFLOW,
                (DataTrackingConstants.KEY__WORKFLOW_CHANGED, newWorkflow),
                (DataTrackingConstants.KEY__WORKFLOW_START, currentWorkflow));
        }

        public static void TrackSessionNotesLinkClicked(string source)
        {
            Track(DataTrackingConstants.FEATURE__SESSION_NOTES, (DataTrackingConstants.KEY__SESSION_NOTES_LINK_CLICKED, source));
        }

        public static void TrackAudiogramConflictOfficeSystemClicked()
        {
            Track(DataTrackingConstants.FEATURE__AUDIOGRAM_CONFLICT_OFFICE_SYSTEM_CLICKED);
        }

        public static void TrackAudiogramConflictHearingAidClicked()
        {
            Track(DataTrackingConstants.FEATURE__AUDIOGRAM_CONFLICT_HEARING_AID_CLICKED);
        }

        public static void EditAudiogramClicked()
        {
            ToolbarItemClicked("Edit Audiogram");
        }

        /// <summary>
        /// Recorded only when the estimated data is used, that is when a side has no valid curve.
        /// </summary>
        public static void TrackUseEstimatedAudiogramData(bool used)
        {
            if (used)
            {
                Track(DataTrackingConstants.FEATURE__USE_ESTIMATED_AUDIOGRAM_DATA_CLICKED);
            }
        }
    }
}
