/*
 * Gives ParameterIdentifier keys, not values, for the aid's self-check memory fields, so code that
 * reads or writes those fields gets the identifiers from an implementation for its platform.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// Names the aid's self-check memory fields on one platform.
    /// </summary>
    public interface ISelfCheckMemoryFieldsProvider
    {
        /// <summary>
        /// Baseline run fields: an attempted flag, a success flag and a fail reason.
        /// </summary>
        ParameterIdentifier SelfCheckBaselineAttemptedStatus { get; }

        ParameterIdentifier SelfCheckBaselineSuccessStatus { get; }

        ParameterIdentifier SelfCheckBaselineFailReason { get; }

        /// <summary>
        /// The matching diagnostic success status is declared further down.
        /// </summary>
        ParameterIdentifier SelfCheckDiagnosticAttemptedStatus { get; }

        ParameterIdentifier SelfCheckHeartRateSensorAttemptedStatus { get; }

        ParameterIdentifier SelfCheckHeartRateSensorSuccessStatus { get; }

        /// <summary>
        /// Counters come in attempt and pass pairs, one pair for the mobile app and one for ProFit,
        /// declared apart.
        /// </summary>
        ParameterIdentifier SelfCheckMobileAppDiagnosticAttemptCounter { get; }

        ParameterIdentifier SelfCheckDiagnosticSuccessStatus { get; }

        ParameterIdentifier SelfCheckCircuitSuccessStatus { get; }

        /// <summary>
        /// Grades for receiver, front mic and rear mic; their success statuses are separate fields
        /// below.
        /// </summary>
        ParameterIdentifier SelfCheckReceiverGrade { get; }

        ParameterIdentifier SelfCheckFrontMicGrade { get; }

        ParameterIdentifier SelfCheckRearMicGrade { get; }

        /// <summary>
        /// Checksum fields come with invalid flags: SelfCheckBaseCheckSumInvalid next to
        /// SelfCheckBaselineCheckSum, and SelfCheckOverallCheckSumInvalid next to
        /// SelfCheckOverallCheckSum.
        /// </summary>
        ParameterIdentifier SelfCheckBaseCheckSumInvalid { get; }

        ParameterIdentifier SelfCheckBaselineCheckSum { get; }

        /// <summary>
        /// Baseline band 1 thresholds, one per microphone.
        /// </summary>
        ParameterIdentifier SelfCheckBaselineFrontMicBand1Thresh { get; }

        ParameterIdentifier SelfCheckBaselineRearMicBand1Thresh { get; }

        ParameterIdentifier SelfCheckFrontMicSuccessStatus { get; }

        ParameterIdentifier SelfCheckProFitDiagnosticAttemptCounter { get; }

        ParameterIdentifier SelfCheckProFitDiagnosticPassCounter { get; }

        ParameterIdentifier SelfCheckMobileAppDiagnosticPassCounter { get; }

        ParameterIdentifier SelfCheckOverallCheckSum { get; }

        ParameterIdentifier SelfCheckOverallCheckSumInvalid { get; }

        ParameterIdentifier SelfCheckRearMicSuccessStatus { get; }

        ParameterIdentifier SelfCheckReceiverSuccessStatus { get; }

        /// <summary>
        /// Timed mic checks keep an attempt and a pass status for each microphone.
        /// </summary>
        ParameterIdentifier SelfCheckTimedFrontMicAttemptStatus { get; }

        ParameterIdentifier SelfCheckTimedFrontMicPassStatus { get; }

        ParameterIdentifier SelfCheckTimedRearMicAttemptStatus { get; }

        ParameterIdentifier SelfCheckTimedRearMicPassStatus { get; }

        ParameterIdentifier SelfCheckSafeModeEnable { get; }
    }
}
