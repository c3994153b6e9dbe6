/*
 * Four speech-indicator phrases, each a master name paired with an index from 4 to 7.
 * PiccoloSpeechIndicatorParameterValues opens with the same pairs and continues to 14. Because
 * these are constants, changes reach other assemblies only when they are recompiled.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public static class SpeechIndicatorParameterValues
    {
        public const string LowBatteryPhraseMasterName = "Battery";
        public const int LowBatteryPhraseIndex = 4;

        public const string EmergencyManagementAlertSentPhraseMasterName = "AlertSent";
        public const int EmergencyManagementAlertSentPhraseIndex = 5;

        public const string EmergencyManagementAlertReceivedPhraseMasterName = "AlertReceived";
        public const int EmergencyManagementAlertReceivedPhraseIndex = 6;

        public const string EmergencyManagementAlertCanceledPhraseMasterName = "AlertCancelled";
        public const int EmergencyManagementAlertCanceledPhraseIndex = 7;
    }
}
