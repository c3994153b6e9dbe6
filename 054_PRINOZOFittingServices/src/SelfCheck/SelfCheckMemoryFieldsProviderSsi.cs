/*
 * Supplies the ParameterIdentifier for each self-check memory field, such as the baseline,
 * diagnostic, heart rate sensor, microphone, checksum and counter values. Every property is
 * expression-bodied and builds a new ParameterIdentifier on each access, so nothing is cached or
 * shared. Most strings equal their property name, but a few differ, and the identity comes from
 * the string, not the property name. Several strings match the ParameterAssociation names used by
 * the first diagnostic result entity, so renaming one here means keeping that entity in step.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    public class SelfCheckMemoryFieldsProviderSsi : ISelfCheckMemoryFieldsProvider
    {
        /// <summary>
        /// Each read returns a fresh object, so two reads of the same property give two distinct
        /// instances. Code that needs to reuse an identifier should keep its own reference.
        /// </summary>
        public ParameterIdentifier SelfCheckBaselineAttemptedStatus => 
            new ParameterIdentifier("SelfCheckBaselineAttemptedStatus");

        public ParameterIdentifier SelfCheckBaselineSuccessStatus =>
            new ParameterIdentifier("SelfCheckBaselineSuccessStatus");

        public ParameterIdentifier SelfCheckBaselineFailReason =>
            new ParameterIdentifier("SelfCheckBaselineFailReason");

        public ParameterIdentifier SelfCheckDiagnosticAttemptedStatus =>
            new ParameterIdentifier("SelfCheckDiagnosticAttemptedStatus");

        public ParameterIdentifier SelfCheckHeartRateSensorAttemptedStatus =>
            new ParameterIdentifier("SelfCheckHeartRateSensorAttemptedStatus");

        public ParameterIdentifier SelfCheckHeartRateSensorSuccessStatus =>
            new ParameterIdentifier("SelfCheckHeartRateSensorSuccessStatus");

        /// <summary>
        /// This is the same string as the first result entity's attempt-count association. The
        /// later entities bind their count to other names.
        /// </summary>
        public ParameterIdentifier SelfCheckMobileAppDiagnosticAttemptCounter =>
            new ParameterIdentifier("SelfCheckMobileAppDiagnosticAttemptCounter");

        /// <summary>
        /// This matches the first result entity's association for its overall success flag. The
        /// later entities bind that flag to an audio path status name instead.
        /// </summary>
        public ParameterIdentifier SelfCheckDiagnosticSuccessStatus =>
            new ParameterIdentifier("SelfCheckDiagnosticSuccessStatus");

        /// <summary>
        /// The property says Circuit, but the string names EEPROM, the same string the first result
        /// entity uses for its circuit flag. The third entity binds its circuit flag to a
        /// SelfCheckCircuitSuccessStatus name, which no property here returns.
        /// </summary>
        public ParameterIdentifier SelfCheckCircuitSuccessStatus =>
            new ParameterIdentifier("SelfCheckEEPROMSuccessStatus");

        public ParameterIdentifier SelfCheckReceiverGrade =>
            new ParameterIdentifier("SelfCheckReceiverGrade");

        public ParameterIdentifier SelfCheckFrontMicGrade =>
            new ParameterIdentifier("SelfCheckFrontMicGrade");

        public ParameterIdentifier SelfCheckRearMicGrade =>
            new ParameterIdentifier("SelfCheckRearMicGrade");

        /// <summary>
        /// Both the property and the string use Base rather than Baseline, unlike their neighbours.
        /// Search for this exact spelling when tracing it.
        /// </summary>
        public ParameterIdentifier SelfCheckBaseCheckSumInvalid =>
            new ParameterIdentifier("SelfCheckBaseCheckSumInvalid");

        public ParameterIdentifier SelfCheckBaselineCheckSum =>
            new ParameterIdentifier("SelfCheckBaselineCheckSum");

        /// <summary>
        /// The front and rear microphones each get three bands, and each band gets an Addr and a
        /// Thresh identifier. That makes twelve identifiers in this run.
        /// </summary>
        public ParameterIdentifier SelfCheckBaselineFrontMicBand1Addr =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand1Addr");

        public ParameterIdentifier SelfCheckBaselineFrontMicBand1Thresh =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand1Thresh");

        public ParameterIdentifier SelfCheckBaselineFrontMicBand2Addr =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand2Addr");

        public ParameterIdentifier SelfCheckBaselineFrontMicBand2Thresh =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand2Thresh");

        public ParameterIdentifier SelfCheckBaselineFrontMicBand3Addr =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand3Addr");

        public ParameterIdentifier SelfCheckBaselineFrontMicBand3Thresh =>
            new ParameterIdentifier("SelfCheckBaselineFrontMicBand3Thresh");

        public ParameterIdentifier SelfCheckBaselineRearMicBand1Addr =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand1Addr");

        public ParameterIdentifier SelfCheckBaselineRearMicBand1Thresh =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand1Thresh");

        public ParameterIdentifier SelfCheckBaselineRearMicBand2Addr =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand2Addr");

        public ParameterIdentifier SelfCheckBaselineRearMicBand2Thresh =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand2Thresh");

        public ParameterIdentifier SelfCheckBaselineRearMicBand3Addr =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand3Addr");

        public ParameterIdentifier SelfCheckBaselineRearMicBand3Thresh =>
            new ParameterIdentifier("SelfCheckBaselineRearMicBand3Thresh");

        public ParameterIdentifier SelfCheckFrontMicSuccessStatus =>
            new ParameterIdentifier("SelfCheckFrontMicSuccessStatus");

        /// <summary>
        /// The strings for this counter and the pass counter below use a different prefix from
        /// their property names.
        /// </summary>
        public ParameterIdentifier SelfCheckProFitDiagnosticAttemptCounter =>
            new ParameterIdentifier("SelfCheckInspireDiagnosticAttemptCounter");

        public ParameterIdentifier SelfCheckProFitDiagnosticPassCounter =>
            new ParameterIdentifier("SelfCheckInspireDiagnosticPassCounter");

        public ParameterIdentifier SelfCheckMobileAppDiagnosticPassCounter =>
            new ParameterIdentifier("SelfCheckMobileAppDiagnosticPassCounter");

        public ParameterIdentifier SelfCheckOverallCheckSum =>
            new ParameterIdentifier("SelfCheckOverallCheckSum");

        public ParameterIdentifier SelfCheckOverallCheckSumInvalid =>
            new ParameterIdentifier("SelfCheckOverallCheckSumInvalid");

        public ParameterIdentifier SelfCheckRearMicSuccessStatus =>
            new ParameterIdentifier("SelfCheckRearMicSuccessStatus");

        public ParameterIdentifier SelfCheckReceiverSuccessStatus =>
            new ParameterIdentifier("SelfCheckReceiverSuccessStatus");

        public ParameterIdentifier SelfCheckTimedFrontMicAttemptStatus =>
            new ParameterIdentifier("SelfCheckTimedFrontMicAttemptStatus");

        public ParameterIdentifier SelfCheckTimedFrontMicPassStatus =>
            new ParameterIdentifier("SelfCheckTimedFrontMicPassStatus");

        public ParameterIdentifier SelfCheckTimedRearMicAttemptStatus =>
            new ParameterIdentifier("SelfCheckTimedRearMicAttemptStatus");

        public ParameterIdentifier SelfCheckTimedRearMicPassStatus =>
            new ParameterIdentifier("SelfCheckTimedRearMicPassStatus");

        /// <summary>
        /// Unlike the others, this string separates its words with underscores, so it cannot be
        /// derived from the property name.
        /// </summary>
        public ParameterIdentifier SelfCheckSafeModeEnable =>
            new ParameterIdentifier("SelfCheck_SafeMode_Enable");
    }
}
