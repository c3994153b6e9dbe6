using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    /// <summary>
    /// Enumerates the set of support voice indicator messages played by the system.
    /// </summary>
    public class VoicePhraseMasterName : StringEnumerationBase<VoicePhraseMasterName>
    {
        /// <summary>
        /// Initializes new instance of the <see cref="VoicePhraseMasterName"/> class.
        /// </summary>
        public VoicePhraseMasterName()
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="VoicePhraseMasterName"/> class with a provided label string.
        /// </summary>
        /// <param name="label">The string from which to initialize the instance.</param>
        public VoicePhraseMasterName(string label) : base(label)
        {
        }

        /// <summary>
        /// Gets an Enum. This Enum serves as our method to interact with the indicators used to notify the user
        /// that the battery is low.
        /// </summary>
        public static VoicePhraseMasterName LowBattery { get; } = new VoicePhraseMasterName("Battery");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with indicators used to notify the user that an
        /// Emergency Management alert was sent.
        /// </summary>
        public static VoicePhraseMasterName EmergencyManagementAlertSent { get; } = new VoicePhraseMasterName("AlertSent");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicators used to notify the user that an
        /// Emergency Management alert was received.
        /// </summary>
        public static VoicePhraseMasterName EmergencyManagementAlertReceived { get; } = new VoicePhraseMasterName("AlertReceived");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicators used to notify the user that an
        /// Emergency Management alert has been cancelled.
        /// </summary>
        public static VoicePhraseMasterName EmergencyManagementAlertCanceled { get; } = new VoicePhraseMasterName("AlertCancelled");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicator used to notify the user when
        /// volume control data is being changed by spoken commands.
        /// </summary>
        public static VoicePhraseMasterName VolumeControlDefault { get; } = new VoicePhraseMasterName("Default Volume");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicator used to notify the user that their requested
        /// volume control data input will result in the hearing instrument's volume being increased.
        /// </summary>
        public static VoicePhraseMasterName VolumeControlLouder { get; } = new VoicePhraseMasterName("Louder");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicator used to notify the user that their requested
        /// volume control data input will result in the hearing instrument's volume being decreased.
        /// </summary>
        public static VoicePhraseMasterName VolumeControlSofter { get; } = new VoicePhraseMasterName("Softer");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicator used to notify the user that their requested
        /// volume control data input will result in the hearing instrument's volume reaching maximum.
        /// </summary>
        public static VoicePhraseMasterName VolumeControlMaximum { get; } = new VoicePhraseMasterName("Maximum Volume");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicator used to notify the user that their requested
        /// volume control data input will result in the hearing instrument's volume reaching minimum.
        /// </summary>
        public static VoicePhraseMasterName VolumeControlMinimum { get; } = new VoicePhraseMasterName("Minimum Volume");

        /// <summary>
        /// Gets an enum. This enum serves as our method to interact with the indicators used to notify the user that an
        /// Emergency Management alert has failed.
        /// </summary>
        public static VoicePhraseMasterName EmergencyManagementAlertFailure { get; } = new VoicePhraseMasterName("AlertFailure");

        /// <summary>
        /// Indicates if the hearing instruments should inform the user that a partner has left the area without their
        /// devices.
        /// </summary>
        public static VoicePhraseMasterName PhoneLeftBehind { get; } = new VoicePhraseMasterName("PhoneLeftBehind");
    }
}
