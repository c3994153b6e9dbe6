/*
 * Records the non-suite-branded device found at fitting start and the lock code preference changes
 * by passing feature constants to Track. The serial number goes as given. Enabling and disabling
 * the lock code are separate features and carry no key/value pairs.
 */
namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the start-fitting states and the user-preference tabs (042) record.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackNonSuiteBrandedDeviceInFitting(string serialNumber)
        {
            Track(DataTrackingConstants.FEATURE__NON_SUITE_BRANDED_DEVICE_IN_FITTING, (DataTrackingConstants.KEY__NON_SUITE_BRANDED_DEVICE_SERIAL_NUMBER, serialNumber));
        }

        public static void UserPreferencesHearingAidLockCodeEnabled()
        {
            Track(DataTrackingConstants.FEATURE__USER_PREFERENCES_HEARING_AID_LOCK_CODE_ENABLED);
        }

        public static void UserPreferencesHearingAidLockCodeDisabled()
        {
            Track(DataTrackingConstants.FEATURE__USER_PREFERENCES_HEARING_AID_LOCK_CODE_DISABLED);
        }
    }
}
