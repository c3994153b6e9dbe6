using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// Implements ISelfCheckMemoryFieldsProvider to work with Piccolo firmware.
    /// </summary>
    public class SelfCheckMemoryFieldsProviderPiccoloV3 : ISelfCheckMemoryFieldsProvider
    {
        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineAttemptedStatus => throw new NotSupportedException("SelfCheckBaselineAttemptedStatus was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineSuccessStatus => throw new NotSupportedException("SelfCheckBaselineSuccessStatus was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFailReason => throw new NotSupportedException("SelfCheckBaselineFailReason was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckDiagnosticAttemptedStatus => new ParameterIdentifier("SelfCheck", "SelfCheckAudioPathAttemptedStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckHeartRateSensorAttemptedStatus => new ParameterIdentifier("SelfCheck", "SelfCheckHeartRateSensorAttemptedStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckHeartRateSensorSuccessStatus => new ParameterIdentifier("SelfCheck", "SelfCheckHeartRateSensorSuccessStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckMobileAppDiagnosticAttemptCounter => new ParameterIdentifier("SelfCheck", "SelfCheckDiagnosticAttemptCount");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckDiagnosticSuccessStatus => new ParameterIdentifier("SelfCheck", "SelfCheckAudioPathSuccessStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckCircuitSuccessStatus => new ParameterIdentifier("SelfCheck", "SelfCheckCircuitSuccessStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckReceiverGrade => new ParameterIdentifier("SelfCheck", "SelfCheckReceiverGrade");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckFrontMicGrade => new ParameterIdentifier("SelfCheck", "SelfCheckFrontMicGrade");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckRearMicGrade => new ParameterIdentifier("SelfCheck", "SelfCheckRearMicGrade");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaseCheckSumInvalid => throw new NotSupportedException("SelfCheckBaseCheckSumInvalid was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineCheckSum => throw new NotSupportedException("SelfCheckBaselineCheckSum was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand1Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandAddr", 0);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand1Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandThreshold", 0);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand2Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandAddr", 1);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand2Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandThreshold", 1);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand3Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandAddr", 2);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineFrontMicBand3Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineFrontMicBandThreshold", 2);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand1Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandAddr", 0);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand1Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandThreshold", 0);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand2Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandAddr", 1);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand2Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandThreshold", 1);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand3Addr => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandAddr", 2);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckBaselineRearMicBand3Thresh => new ParameterIdentifier("SelfCheck", "SelfCheckBaselineRearMicBandThreshold", 2);

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckFrontMicSuccessStatus => throw new NotSupportedException("SelfCheckFrontMicSuccessStatus was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckProFitDiagnosticAttemptCounter => new ParameterIdentifier("SelfCheck", "SelfCheckDiagnosticAttemptCount");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckProFitDiagnosticPassCounter => new ParameterIdentifier("SelfCheck", "SelfCheckDiagnosticPassCount");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckMobileAppDiagnosticPassCounter => new ParameterIdentifier("SelfCheck", "SelfCheckDiagnosticPassCount");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckOverallCheckSum => throw new NotSupportedException("SelfCheckOverallCheckSum was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckOverallCheckSumInvalid => throw new NotSupportedException("SelfCheckOverallCheckSumInvalid was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckRearMicSuccessStatus => throw new NotSupportedException("SelfCheckRearMicSuccessStatus was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckReceiverSuccessStatus => throw new NotSupportedException("SelfCheckReceiverSuccessStatus was removed in Piccolo.");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckTimedFrontMicAttemptStatus => new ParameterIdentifier("SelfCheck", "SelfCheckTimedFrontMicAttemptStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckTimedFrontMicPassStatus => new ParameterIdentifier("SelfCheck", "SelfCheckTimedFrontMicPassStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckTimedRearMicAttemptStatus => new ParameterIdentifier("SelfCheck", "SelfCheckTimedRearMicAttemptStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckTimedRearMicPassStatus => new ParameterIdentifier("SelfCheck", "SelfCheckTimedRearMicPassStatus");

        /// <inheritdoc />
        public ParameterIdentifier SelfCheckSafeModeEnable => throw new NotSupportedException("SelfCheckSafeModeEnable was removed in Piccolo.");
    }
}
