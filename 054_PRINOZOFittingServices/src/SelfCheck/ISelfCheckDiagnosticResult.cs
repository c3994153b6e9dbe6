/*
 * Declares a self-check result holding overall success, heart rate sensor flags, circuit status,
 * percent-good scores for the receiver and both microphones, a user run count and a timestamp.
 */
using System;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    public interface ISelfCheckDiagnosticResult
    {
        bool IsDiagnosticSuccessful { get; }

        bool HeartRateSensorStatusAttempted { get; }

        bool IsHeartRateSensorSuccess { get; }

        bool IsHeartRateSensorGood { get; }

        bool IsCircuitGood { get; }

        int ReceiverPercentGood { get; }

        int FrontMicrophonePercentGood { get; }

        int RearMicrophonePercentGood { get; }

        int NumberOfUserRuns { get; }

        DateTimeOffset Timestamp { get; }
    }
}
