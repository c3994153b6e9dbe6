using System.Globalization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events remote programming (023) records: a remote programming token generated, and whether a patient is
    /// associated with it; and an action taken in the hearing-loss simulator (013); under the features and keys the
    /// constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackRemoteProgrammingTokenGenerated(bool isPatientAssociated)
        {
            Track(DataTrackingConstants.FEATURE__REMOTE_PROGRAMMING_TOKEN_GENERATED,
                (DataTrackingConstants.KEY__REMOTE_PROGRAMMING_TOKEN_PATIENT_ASSOCIATED, isPatientAssociated.ToString(CultureInfo.InvariantCulture)));
        }

        public static void HLSAudiogramPresetChanged(string preset)
        {
            Track(DataTrackingConstants.FEATURE__HLS_AUDIOGRAM_PRESET_CHANGED, (DataTrackingConstants.KEY__HLS_AUDIOGRAM_PRESET_CHANGED, preset));
        }

        public static void HLSActionTaken(string action)
        {
            Track(DataTrackingConstants.FEATURE__HLS_ACTION_TAKEN, (DataTrackingConstants.KEY__HLS_ACTION, action));
        }
    }
}
