/*
 * Holds the string keys for the logical parameters of the Ric commands and events as constants.
 * Each key is "Ric." followed by the member's own name.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.DataParams
{
    /// <summary>
    /// Names of the logical parameters that the Ric commands and events provide.
    /// </summary>
    public static class RicParameterNames
    {
        /// <summary>
        /// As const values these are compiled into the assemblies that use them, so changing a
        /// value needs those assemblies rebuilt.
        /// </summary>
        public const string GetCapabilities = "Ric.GetCapabilities";

        public const string GetControlFlags = "Ric.GetControlFlags";

        public const string GetStatus = "Ric.GetStatus";

        public const string Nop = "Ric.Nop";

        public const string SetControlFlags = "Ric.SetControlFlags";

        /// <summary>
        /// The sensor requests come in start and stop pairs per sensor and mode; heart rate has
        /// both a continuous and an on-demand pair.
        /// </summary>
        public const string StartHeartRateSensorContinuousModeRequest = "Ric.StartHeartRateSensorContinuousModeRequest";

        public const string StartHeartRateSensorOnDemandModeRequest = "Ric.StartHeartRateSensorOnDemandModeRequest";

        public const string StartSpO2SensorOnDemandModeRequest = "Ric.StartSpO2SensorOnDemandModeRequest";

        public const string StartTemperatureSensorOnDemandModeRequest = "Ric.StartTemperatureSensorOnDemandModeRequest";

        public const string StopHeartRateSensorContinuousModeRequest = "Ric.StopHeartRateSensorContinuousModeRequest";

        public const string StopHeartRateSensorOnDemandModeRequest = "Ric.StopHeartRateSensorOnDemandModeRequest";

        public const string StopSpO2SensorOnDemandModeRequest = "Ric.StopSpO2SensorOnDemandModeRequest";

        public const string StopTemperatureSensorOnDemandModeRequest = "Ric.StopTemperatureSensorOnDemandModeRequest";
    }
}
