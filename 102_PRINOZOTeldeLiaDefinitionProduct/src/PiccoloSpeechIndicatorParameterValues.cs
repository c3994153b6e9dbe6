/*
 * Pairs each speech-indicator phrase's master name with its index as compile-time constants, and
 * the indexes run 4 to 14 without gaps. The first four pairs match those in
 * SpeechIndicatorParameterValues exactly. Because these are const, their values are copied into
 * any calling assembly when it is compiled, so a change made here reaches other assemblies only
 * after they are rebuilt.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public static class PiccoloSpeechIndicatorParameterValues
    {
        public const string LowBatteryPhraseMasterName = "Battery";
        public const int LowBatteryPhraseIndex = 4;

        public const string EmergencyManagementAlertSentPhraseMasterName = "AlertSent";
        public const int EmergencyManagementAlertSentPhraseIndex = 5;

        public const string EmergencyManagementAlertReceivedPhraseMasterName = "AlertReceived";
        public const int EmergencyManagementAlertReceivedPhraseIndex = 6;

        /// <summary>
        /// The master name is spelled AlertCancelled, with two l's, unlike the member name.
        /// </summary>
        public const string EmergencyManagementAlertCanceledPhraseMasterName = "AlertCancelled";
        public const int EmergencyManagementAlertCanceledPhraseIndex = 7;

        /// <summary>
        /// Some master names contain spaces, as "Default Volume" does, and they are kept exactly as
        /// written.
        /// </summary>
        public const string VolumeControlDefaultVolumePhraseMasterName = "Default Volume";
        public const int VolumeControlDefaultVolumePhraseIndex = 8;

        public const string VolumeControlLouderPhraseMasterName = "Louder";
        public const int VolumeControlLouderPhraseIndex = 9;

        public const string VolumeControlSofterPhraseMasterName = "Softer";
        public const int VolumeControlSofterPhraseIndex = 10;

        public const string VolumeControlMaximumVolumePhraseMasterName = "Maximum Volume";
        public const int VolumeControlMaximumVolumePhraseIndex = 11;

        public const string VolumeControlMinimumVolumePhraseMasterName = "Minimum Volume";
        public const int VolumeControlMinimumVolumePhraseIndex = 12;

        public const string EmergencyManagementAlertFailurePhraseMasterName = "AlertFailure";
        public const int EmergencyManagementAlertFailurePhraseIndex = 13;

        public const string PhoneLeftBehindPhraseMasterName = "PhoneLeftBehind";
        public const int PhoneLeftBehindPhraseIndex = 14;
    }
}
