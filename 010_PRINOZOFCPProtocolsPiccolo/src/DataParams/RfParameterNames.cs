/*
 * Holds the string keys for the logical parameters of the Rf commands and events as constants.
 * Each key is "Rf." followed by the member's own name. The prefix keeps these keys distinct from
 * those of other groups, such as the "Ric." keys.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.DataParams
{
    /// <summary>
    /// Names of the logical parameters that the Rf commands and events provide.
    /// </summary>
    public static class RfParameterNames
    {
        /// <summary>
        /// These are const fields, so their values are copied into every assembly that uses them at
        /// compile time. A changed value only takes effect in those assemblies after they are
        /// rebuilt.
        /// </summary>
        public const string ControlFlagsV2a = "Rf.ControlFlagsV2a";

        public const string RfStatusChanged = "Rf.RfStatusChanged";

        public const string RfTestResult = "Rf.RfTestResult";

        public const string SetFrontEndMode = "Rf.SetFrontEndMode";

        public const string SetHighSpeedMode = "Rf.SetHighSpeedMode";

        public const string SetStatsControl = "Rf.SetStatsControl";

        public const string Start2MbpsLeReceiverTest = "Rf.Start2MbpsLeReceiverTest";

        public const string Start2MbpsLeTransmitterTest = "Rf.Start2MbpsLeTransmitterTest";

        public const string Start2MbpsModulatedTransmitSweep = "Rf.Start2MbpsModulatedTransmitSweep";

        public const string StartAuracastScan = "Rf.StartAuracastScan";

        public const string StartCrystalTrimTest = "Rf.StartCrystalTrimTest";

        public const string StartCwSweepTest = "Rf.StartCwSweepTest";

        public const string StartCwTransmitTest = "Rf.StartCwTransmitTest";

        public const string StartE2eAdvertisingChannelTest = "Rf.StartE2eAdvertisingChannelTest";

        public const string StartE2eDataChannelTest = "Rf.StartE2eDataChannelTest";

        public const string StartLeAdvertisementOverrideTest = "Rf.StartLeAdvertisementOverrideTest";

        public const string StartMfiTest = "Rf.StartMfiTest";

        public const string StartRetrieveConnectionRssiValues = "Rf.StartRetrieveConnectionRssiValues";

        public const string StartRetrieveRssi = "Rf.StartRetrieveRssi";

        public const string StartSingleChannelRssiTest = "Rf.StartSingleChannelRssiTest";

        public const string StartTest = "Rf.StartTest";

        /// <summary>
        /// Start and stop actions have separate keys, for example StartAuracastScan and
        /// StopAuracastScan, so each direction is looked up by its own name.
        /// </summary>
        public const string StopAuracastScan = "Rf.StopAuracastScan";

        public const string StopE2eTest = "Rf.StopE2eTest";

        public const string WriteMacAddress = "Rf.WriteMacAddress";
    }
}
